using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows;

namespace RpgMakerSaveEdit
{
    [ExcludeFromCodeCoverage]
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This defaults to true, so closing from the title bar also saves.
        /// </summary>
        private bool SaveOnClose { get; set; } = true;

        private List<DataGrid> Grids { get; } = new List<DataGrid>();

        public MainWindow(IFile file)
        {
            InitializeComponent();
            Title = file.Name;
            // An unsupported extension throws here, before any tab is built.
            SavedGame = SavedGame.Create(file);
            CreatePartyTab();
            CreateItemTabs();

            // The menu stays disabled for formats that cannot edit variables.
            EditVariablesMenuItem.IsEnabled = SavedGame.CanEditVariables;
        }

        private SavedGame SavedGame { get; }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (!SaveOnClose)
                return;

            // Pending cell edits must be committed before Save, or the last typed value would be
            // lost.
            Grids.ForEach(dg => dg.ForceCommitEdit());

            SavedGame?.Save();
        }

        private void OnExit(object sender, ExecutedRoutedEventArgs e)
        {
            SaveOnClose = false;
            Close();
        }

        private void OnSaveAndExit(object sender, ExecutedRoutedEventArgs e)
        {
            SaveOnClose = true;
            Close();
        }

        private void OnEditSwitchesChecked(object sender, RoutedEventArgs e)
        {
            // Disabling the item makes sure the variable tabs are created only once.
            EditVariablesMenuItem.IsEnabled = false;

            var controlToSelect = CreateVariablesTabs();
            Tabs.SelectedItem = controlToSelect;
        }

        private void CreatePartyTab()
        {
            var values = SavedGame.Values;
            var partyTab = CreateTab("Party");
            CreateGrid(partyTab, values, true);
        }

        private void CreateItemTabs()
        {
            var items = SavedGame.GetItems();
            var itemTab = CreateTab("Items");
            CreateGrid(itemTab, items, true);
        }

        private Control CreateVariablesTabs()
        {
            // Variables are loaded only on request, not when the window opens.
            var variables = SavedGame.GetVariables();
            var switchesTab = CreateTab("Switches");
            CreateCheckboxList(switchesTab, variables.Switches);
            var variablesTab = CreateTab("Variables");
            CreateGrid(variablesTab, variables.Variables, false);
            return switchesTab;
        }

        private TabItem CreateTab(string header)
        {
            var tab = new TabItem() { Header = header };
            Tabs.Items.Add(tab);
            return tab;
        }

        private DataGrid CreateGrid(ContentControl parent, object data, bool groupData)
        {
            // This is the shared default view of the collection, so grouping added here applies
            // wherever that collection is bound.
            var cvs = CollectionViewSource.GetDefaultView(data);
            var grid = new DataGrid()
            {
                HeadersVisibility = DataGridHeadersVisibility.None,
                GridLinesVisibility = DataGridGridLinesVisibility.None,
                AutoGenerateColumns = false,
                Background = Brushes.White
            };
            DockPanel.SetDock(grid, Dock.Bottom);
            // Content scrolls by pixels instead of by whole rows.
            ScrollViewer.SetCanContentScroll(grid, false);

            // Bind to name and value proxies.
            grid.Columns.Add(new DataGridTextColumn()
            {
                Binding = new Binding(nameof(IGameValue<object>.Name))
                {
                    Mode = BindingMode.OneWay
                }
            });
            // Edits are converted from text back to the proxy's type. Text that fails to convert
            // does not update the proxy.
            grid.Columns.Add(new DataGridTextColumn()
            {
                Binding = new Binding(nameof(IGameValue<object>.Value))
                {
                    Mode = BindingMode.TwoWay
                }
            });

            if (groupData)
                GroupData(cvs, grid);

            grid.ItemsSource = cvs;
            parent.Content = grid;
            // Kept so that OnClosing can commit edits in every grid.
            Grids.Add(grid);
            return grid;
        }

        private void GroupData(ICollectionView data, ItemsControl itemsControl)
        {
            // GroupItem.Name is the GameValueGrouping itself, which is why the header binds
            // Name.Name.
            data.GroupDescriptions.Add(new PropertyGroupDescription(nameof(IGameValue<object>.Group)));
            var groupStyle = new GroupStyle()
            {
                ContainerStyle = (Style)FindResource("CommonGroupStyle")
            };
            itemsControl.GroupStyle.Add(groupStyle);
        }

        private ListBox CreateCheckboxList(ContentControl parent, IEnumerable<IGameValue<bool>> data)
        {
            var list = new ListBox();
            ScrollViewer.SetCanContentScroll(list, false);
            foreach (var entry in data)
            {
                // The value is copied once here. Later changes flow back only through the Checked
                // and Unchecked handlers.
                var item = new CheckBox()
                {
                    Content = entry.Name,
                    IsChecked = entry.Value,
                    DataContext = entry
                };
                item.Checked += OnChecked;
                item.Unchecked += OnChecked;
                list.Items.Add(item);
            }
            parent.Content = list;
            return list;
        }

        private static void OnChecked(object sender, RoutedEventArgs e)
        {
            var typedSender = (CheckBox)sender;
            var proxy = (IGameValue<bool>)typedSender.DataContext;
            // An indeterminate state is stored as false.
            proxy.Value = typedSender.IsChecked == true;
        }
    }
}
