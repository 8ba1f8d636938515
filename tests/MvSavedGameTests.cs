/*
 * xUnit tests for RPG Maker MV saves opened through SavedGame.Create. They cover mapped values,
 * named items, switches and variables, save and reopen, refusal of other file types, the LZString
 * codec against fixed output, and MvMapper on small hand-built graphs. Each test that changes
 * files works on its own copy from TestGames.Copy, so edits never leak between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RpgMakerSaveEdit.Mv;
using Xunit;

namespace RpgMakerSaveEdit.Tests
{
    public class MvSavedGameTests
    {
        /// <summary>
        /// Static, so one copy is made for the class and shared by the tests that only read it.
        /// </summary>
        private static readonly string SavePath = Path.Combine(TestGames.Copy("mv"), "www", "save", "file1.rpgsave");

        [Fact]
        public void ValuesHoldGoldAndEachNamedActorsXpAndBonuses()
        {
            using (var game = TestGames.Open(SavePath))
            {
                // Keys join group and name, as in Party/Gold, so equal value names under different
                // groups stay distinct.
                var values = game.Values.ToDictionary(v => $"{v.Group.Name}/{v.Name}", v => v.Value);

                Assert.Equal(1234, values["Party/Gold"]);
                Assert.Equal(250, values["Harold/Class 1 XP"]);
                Assert.Equal(9000, values["Harold/Class 4 XP"]);
                Assert.Equal(5, values["Harold/Bonus ATK"]);
                Assert.Equal(-200, values["Harold/Bonus LUK"]);
                Assert.Equal(new[] { "Party", "Harold" }, game.Values.Select(v => v.Group.Name).Distinct());
                Assert.Equal(11, values.Count);
            }
        }

        [Fact]
        public void ItemsPairEachIdWithItsNameAndCount()
        {
            using (var game = TestGames.Open(SavePath))
            {
                // Each name is the id, a colon and the data file's name for it. Zero counts still
                // get a row, as Sword=0 and Shield=0 show.
                var items = game.GetItems().Select(v => $"{v.Group.Name}/{v.Name}={v.Value}");

                Assert.Equal(new[] { "Items/1: Potion=3", "Items/3: Ether=1", "Weapons/1: Sword=0", "Weapons/2: Axe=1", "Armors/1: Shield=0" }, items);
            }
        }

        [Fact]
        public void VariablesAreLabelledWithTheGamesIds()
        {
            using (var game = TestGames.Open(SavePath))
            {
                Assert.True(game.CanEditVariables);
                var variables = game.GetVariables();

                // Names carry the game's own ids, so an unnamed id such as switch 2 leaves a gap
                // in the numbering.
                Assert.Equal(new[] { "1: Door open=True", "3: Boss beaten=False" }, variables.Switches.Select(v => $"{v.Name}={v.Value}"));
                Assert.Equal(new[] { "1: Coins=77", "2: Steps=300000" }, variables.Variables.Select(v => $"{v.Name}={v.Value}"));
            }
        }

        [Fact]
        public void VariablesCannotBeEditedWithoutSystemJson()
        {
            var gamePath = TestGames.Copy("mv");
            // Without System.json there are no switch or variable names, so CanEditVariables has
            // to be false.
            File.Delete(Path.Combine(gamePath, "www", "data", "System.json"));

            using (var game = TestGames.Open(Path.Combine(gamePath, "www", "save", "file1.rpgsave")))
            {
                Assert.False(game.CanEditVariables);
            }
        }

        [Fact]
        public void SaveWritesTheEditsAndReopeningShowsThem()
        {
            var path = Path.Combine(TestGames.Copy("mv"), "www", "save", "file1.rpgsave");
            using (var game = TestGames.Open(path))
            {
                var variables = game.GetVariables();
                // The edits span all four kinds of value before a single Save: mapped values, an
                // item, a switch and a variable.
                game.Values.Single(v => v.Name == "Gold").Value = 4321;
                game.Values.Single(v => v.Name == "Class 4 XP").Value = 12345;
                game.GetItems().Single(v => v.Name == "1: Potion").Value = 7;
                variables.Switches.Single(v => v.Name == "3: Boss beaten").Value = true;
                variables.Variables.Single(v => v.Name == "1: Coins").Value = -5;
                game.Save();
            }

            using (var game = TestGames.Open(path))
            {
                var variables = game.GetVariables();
                Assert.Equal(4321, game.Values.Single(v => v.Name == "Gold").Value);
                Assert.Equal(12345, game.Values.Single(v => v.Name == "Class 4 XP").Value);
                // Class 1 XP was left alone. Checking it shows that writing Class 4 XP kept the
                // other entry of the same hash intact.
                Assert.Equal(250, game.Values.Single(v => v.Name == "Class 1 XP").Value);
                // The counts follow the order of the items test, 3, 1, 0, 1, 0, with only the
                // Potion changed to 7.
                Assert.Equal(new[] { 7, 1, 0, 1, 0 }, game.GetItems().Select(v => v.Value));
                // Switch 1 was already true, and switch 3 was set by the edit.
                Assert.Equal(new[] { true, true }, variables.Switches.Select(v => v.Value));
                Assert.Equal(new[] { -5, 300000 }, variables.Variables.Select(v => v.Value));
            }
        }

        [Fact]
        public void ClosingWithoutSaveLeavesTheFileAlone()
        {
            var path = Path.Combine(TestGames.Copy("mv"), "www", "save", "file1.rpgsave");
            var bytes = File.ReadAllBytes(path);
            using (var game = TestGames.Open(path))
            {
                game.Values.Single(v => v.Name == "Gold").Value = 4321;
                game.GetItems().First().Value = 7;
            }

            // Disposing the game without Save must leave the file byte for byte as it was before
            // opening.
            Assert.Equal(bytes, File.ReadAllBytes(path));
        }

        [Fact]
        public void OtherExtensionsAreRefused()
        {
            var path = Path.Combine(TestGames.Copy("mv"), "www", "data", "notes.txt");
            // The file only needs to exist. Its extension alone causes the refusal, and the
            // message names it with the dot.
            File.WriteAllText(path, "");

            var exception = Assert.Throws<NotSupportedException>(() => TestGames.Open(path));
            Assert.Equal("Can't edit files of type .txt.", exception.Message);
        }

        [Fact]
        public void LZStringReadsAndWritesTheRealLibrarysForm()
        {
            // The compressed form was written by the npm package lz-string 1.5.0.
            const string json = "{\"_title\":\"Caf\u00e9 \u65e5\u672c\",\"_data\":[true,true,true,true,true]}";
            const string compressed = "N4Ig+gLglhA2CmIBcIDCBDAZgS4ASFPTQGnMQAacAE3QnWQG0IAnAV3hMZbedfe64F0AvkA=";

            // Both directions are checked: decompression must give the JSON back, and compression
            // must reproduce the very same characters, padding included.
            Assert.Equal(json, LZString.decompressFromBase64(compressed));
            Assert.Equal(compressed, LZString.compressToBase64(json));
        }

        [Fact]
        public void MappingsSkipNamelessActorsAndValuesOfOtherTypes()
        {
            // Gold is a string, the first actor slot is null, the second actor's name is empty,
            // and the named actor has one decimal XP entry and a three-slot bonus array.
            var graph = new Dictionary<string, object>
            {
                ["party"] = new Dictionary<string, object> { ["_gold"] = "none" },
                ["actors"] = new Dictionary<string, object>
                {
                    ["_data"] = new object[]
                    {
                        null,
                        new Dictionary<string, object> { ["_name"] = "", ["_exp"] = new Dictionary<string, object> { ["1"] = 5 } },
                        new Dictionary<string, object>
                        {
                            ["_name"] = "Ann",
                            ["_exp"] = new Dictionary<string, object> { ["1"] = 10, ["2"] = 1.5m },
                            ["_paramPlus"] = new object[] { 1, 2, 3 }
                        }
                    }
                }
            };

            // Only the integer class XP survives. String gold, the empty name, decimal XP and a
            // bonus array whose length doesn't match the stat names each give no value.
            Assert.Equal(new[] { "Ann/Class 1 XP" }, MvMapper.GetMappings(graph).Select(v => $"{v.Group.Name}/{v.Name}"));
        }

        [Fact]
        public void VariablesSkipUnnamedSlotsAndSlotsWithoutAnInteger()
        {
            var graph = new Dictionary<string, object>
            {
                ["variables"] = new Dictionary<string, object> { ["_data"] = new object[] { 1, 5, "text", null } }
            };

            // The empty first name skips slot 0, slot 2 holds text, slot 3 holds null, and the
            // fifth name lies past the data's end.
            var variables = MvMapper.GetVariables(graph, "", "Coins", "Text", "Empty", "Past the end");

            Assert.Equal(new[] { "1: Coins" }, variables.Select(v => v.Name));
            Assert.Empty(MvMapper.GetSwitches(graph, "", "Door open"));

            // A save may hold more switches than the game names.
            graph["switches"] = new Dictionary<string, object> { ["_data"] = new object[] { null, true, false } };
            // The names are "" and Door open: slot 0 goes unlisted for its empty name, and slot 2
            // for having no name at all.
            Assert.Equal(new[] { "1: Door open" }, MvMapper.GetSwitches(graph, "", "Door open").Select(v => v.Name));
        }
    }
}
