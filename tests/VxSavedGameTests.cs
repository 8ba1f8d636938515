/*
 * xUnit tests for VX and VX Ace saves opened through SavedGame.Create, plus the integer reader,
 * the patch writer and the archive beneath them. Ace cases run both on loose Data files and on
 * Game.rgss3a and expect the same names either way. Patch tests compare exact bytes from small
 * in-memory streams. The other tests work on copies from TestGames.Copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RpgMakerSaveEdit.FileSystem;
using RpgMakerSaveEdit.Vx;
using Xunit;

namespace RpgMakerSaveEdit.Tests
{
    public class VxSavedGameTests
    {
        /// <summary>
        /// Copied once for the class. Only tests that don't save use these paths.
        /// </summary>
        private static readonly string AceSavePath = Path.Combine(TestGames.Copy("ace"), "Save01.rvdata2");

        private static readonly string VxSavePath = Path.Combine(TestGames.Copy("vx"), "Save1.rvdata");

        [Fact]
        public void AceValuesHoldGoldAndEachNamedActorsXpAndBonuses()
        {
            using (var game = TestGames.Open(AceSavePath))
            {
                var values = game.Values.ToDictionary(v => $"{v.Group.Name}/{v.Name}", v => v.Value);

                Assert.Equal(1234, values["Party/Gold"]);
                Assert.Equal(250, values["Eric/Class 1 XP"]);
                Assert.Equal(9000, values["Eric/Class 4 XP"]);
                Assert.Equal(5, values["Eric/Bonus ATK"]);
                Assert.Equal(-200, values["Eric/Bonus LUK"]);
                Assert.Equal(new[] { "Party", "Eric" }, game.Values.Select(v => v.Group.Name).Distinct());
                Assert.Equal(11, values.Count);
            }
        }

        [Fact]
        public void VxValuesHoldGoldAndEachActorsXp()
        {
            using (var game = TestGames.Open(VxSavePath))
            {
                // A VX actor's @exp is one integer, so each actor gives a single XP row with no
                // per-class split.
                Assert.Equal(new[] { "Party/Gold=555", "Ralph/XP=640", "Ulrika/XP=90" }, game.Values.Select(v => $"{v.Group.Name}/{v.Name}={v.Value}"));
            }
        }

        [Theory]
        [InlineData("ace")]
        [InlineData("acearc")]
        public void AceItemsAndVariablesAreNamedFromTheDataFilesOrTheArchive(string gameName)
        {
            using (var game = TestGames.Open(Path.Combine(TestGames.Copy(gameName), "Save01.rvdata2")))
            {
                // The non-ASCII name checks that names come through intact from both loose files
                // and the archive.
                Assert.Equal(new[] { "Items/1: Potion=3", "Items/3: Ether \u00e9=1", "Weapons/1: Sword=0", "Weapons/2: Axe=1", "Armors/1: Shield=0" }, game.GetItems().Select(v => $"{v.Group.Name}/{v.Name}={v.Value}"));
                Assert.True(game.CanEditVariables);
                var variables = game.GetVariables();
                Assert.Equal(new[] { "1: Door open=True", "3: Boss beaten=False" }, variables.Switches.Select(v => $"{v.Name}={v.Value}"));
                Assert.Equal(new[] { "1: Coins=77", "2: Steps=300000" }, variables.Variables.Select(v => $"{v.Name}={v.Value}"));
            }
        }

        [Fact]
        public void VxItemsAndVariablesAreNamedFromTheDataFiles()
        {
            using (var game = TestGames.Open(VxSavePath))
            {
                Assert.Equal(new[] { "1: Potion=2", "3: Ether \u00e9=0", "1: Sword=1", "2: Axe=0", "1: Shield=4" }, game.GetItems().Select(v => $"{v.Name}={v.Value}"));
                var variables = game.GetVariables();
                Assert.Equal(new[] { "1: Door open=False", "3: Boss beaten=False" }, variables.Switches.Select(v => $"{v.Name}={v.Value}"));
                // Variable 2 is missing, so its slot lacks a name or an integer. The next listed
                // id is 3.
                Assert.Equal(new[] { "1: Coins=12", "3: Unset=4" }, variables.Variables.Select(v => $"{v.Name}={v.Value}"));
            }
        }

        [Fact]
        public void VariablesCannotBeEditedWithoutSystemData()
        {
            var gamePath = TestGames.Copy("vx");
            // Without System.rvdata, GetDataFile gives null, and that is what CanEditVariables
            // checks.
            File.Delete(Path.Combine(gamePath, "Data", "System.rvdata"));

            using (var game = TestGames.Open(Path.Combine(gamePath, "Save1.rvdata")))
            {
                Assert.False(game.CanEditVariables);
            }
        }

        [Theory]
        [InlineData("ace", "Save01.rvdata2")]
        [InlineData("vx", "Save1.rvdata")]
        public void SaveWritesTheEditsAndReopeningShowsThem(string gameName, string saveName)
        {
            var path = Path.Combine(TestGames.Copy(gameName), saveName);
            using (var game = TestGames.Open(path))
            {
                // This must run before Save, because only the switches and variables it hands out
                // join Patches and get written.
                var variables = game.GetVariables();
                game.Values.Single(v => v.Name == "Gold").Value = 4321;
                // This is the first value after gold. In Marshal form, -70000 takes four bytes,
                // more than any original XP, so the bytes after it shift.
                game.Values.Skip(1).First().Value = -70000;
                game.GetItems().Single(v => v.Name == "3: Ether \u00e9").Value = 200;
                variables.Switches.Single(v => v.Name == "3: Boss beaten").Value = true;
                variables.Variables.Single(v => v.Name == "1: Coins").Value = 0;
                game.Save();
            }

            using (var game = TestGames.Open(path))
            {
                var variables = game.GetVariables();
                Assert.Equal(4321, game.Values.Single(v => v.Name == "Gold").Value);
                Assert.Equal(-70000, game.Values.Skip(1).First().Value);
                Assert.Equal(200, game.GetItems().Single(v => v.Name == "3: Ether \u00e9").Value);
                Assert.True(variables.Switches.Single(v => v.Name == "3: Boss beaten").Value);
                Assert.Equal(0, variables.Variables.Single(v => v.Name == "1: Coins").Value);
            }
        }

        [Fact]
        public void ClosingWithoutSaveLeavesTheFileAlone()
        {
            var path = Path.Combine(TestGames.Copy("ace"), "Save01.rvdata2");
            var bytes = File.ReadAllBytes(path);
            using (var game = TestGames.Open(path))
            {
                game.Values.Single(v => v.Name == "Gold").Value = 4321;
                game.GetItems().First().Value = 7;
            }

            Assert.Equal(bytes, File.ReadAllBytes(path));
        }

        /// <summary>
        /// Marshal integer forms: 0x00 is 0. 0x06 is 6 minus 5, giving 1. 0xFA is signed -6 plus 5,
        /// giving -1. 0x01 0xC8 is one length byte, then 200. 0xFF 0x38 is one negative byte, 0x38
        /// minus 256, giving -200. 0xFC is four bytes, little-endian 0x80000000.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x00 }, 0)]
        [InlineData(new byte[] { 0x06 }, 1)]
        [InlineData(new byte[] { 0xFA }, -1)]
        [InlineData(new byte[] { 0x01, 0xC8 }, 200)]
        [InlineData(new byte[] { 0xFF, 0x38 }, -200)]
        [InlineData(new byte[] { 0xFC, 0x00, 0x00, 0x00, 0x80 }, int.MinValue)]
        public void ReadIntegerReadsEachForm(byte[] bytes, int expected)
        {
            Assert.Equal(expected, new RbPrimitiveReader(new MemoryStream(bytes)).ReadInteger());
        }

        [Fact]
        public void PatchWritesIntegersSwitchArraysAndItemHashesInPlace()
        {
            var source = new MemoryStream(new byte[] { 1, 2, 3, 4, 5 });
            var items = RpgItems.Create(new[] { new KeyValuePair<object, object>(1, 3), new KeyValuePair<object, object>(2, 0) }, new GameValueGrouping("Items"), new string[0]);

            // Patches are applied in position order, whatever order they come in. The result is
            // byte 0 kept, then 'i' -200 over byte 1, then a three-element array over bytes 2 to
            // 3. Last comes an item hash over byte 4 with one pair, 1 to 3, since the zero-count
            // id 2 is left out.
            var patched = RbWriter.Patch(source,
                new PatchableItems(new Offset(4, 5), items),
                new RbInteger(-200, 1, 2),
                new RbArray(new object[] { true, null, false }, 2, 4));

            var expected = new byte[] { 1, (byte)'i', 0xFF, 0x38, (byte)'[', 0x01, 0x03, (byte)'T', (byte)'0', (byte)'F', (byte)'{', 0x01, 0x01, (byte)'i', 0x01, 0x01, (byte)'i', 0x01, 0x03 };
            Assert.Equal(expected, patched);
            // The ranges [0,3) and [2,4) overlap, so Patch refuses them.
            Assert.Throws<InvalidOperationException>(() => RbWriter.Patch(source, new RbInteger(1, 0, 3), new RbInteger(2, 2, 4)));
        }

        [Fact]
        public void ArchiveFindsAnEntryAndGivesNullForAMissingName()
        {
            var dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            var archive = new VxAceArchive(new FileAdapter(Path.Combine(dataPath, "acearc", "Game.rgss3a")));

            var entry = (ArchiveFile)archive.GetFile("Data\\Items.rvdata2");

            // An archive entry's contents equal the loose file's bytes. A missing name gives null,
            // like DirectoryAdapter.GetFile.
            Assert.Equal(File.ReadAllBytes(Path.Combine(dataPath, "ace", "Data", "Items.rvdata2")), entry.Contents);
            Assert.Null(archive.GetFile("Data\\Missing.rvdata2"));
        }
    }
}
