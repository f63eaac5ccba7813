using System;
using System.IO;
using System.Text.RegularExpressions;

using Xunit;

namespace Tuner.Tests {
	/// <summary>
	/// The commands that drive the player, each run on the library that Run.WithLibrary writes.
	/// </summary>
	public class PlayerTests {
		const String TRACK_101 = "101:Björk|Debut|Ära|1993|4:05|80";
		const String TRACK_102 = "102:Nobody|Lost|Gone|2001|1:01|20";

		/// <summary>
		/// The targeted track and the play state, as the player keeps them in the library file.
		/// </summary>
		static String PlayerState(Run run) {
			var text = File.ReadAllText(run.Library);
			return Regex.Match(text, @"Player Track ID</key>\s*<integer>(\d+)").Groups[1].Value + " " +
			       Regex.Match(text, @"Player State</key>\s*<string>(\w+)").Groups[1].Value;
		}

		[Fact]
		public void ShowTracksListsFileTracks() {
			var output = new Run().WithLibrary().Tuner("", "show", "tracks");

			Assert.EndsWith("\n" + TRACK_101 + "\n" + TRACK_102 + "\n", output);
			Assert.DoesNotContain("103:", output);
		}

		[Fact]
		public void ShowLocationsFallsBackToTheXmlMapForAMissingFile() {
			var run = new Run().WithLibrary();

			var output = run.Tuner("", "show", "locations");

			Assert.Contains("\n101:" + run.Home + "/m/a.mp3\n", output);
			Assert.Contains("\n102:file://" + run.Home + "/gone/c.mp3\n", output);
			Assert.DoesNotContain("E:  ", output);
		}

		[Fact]
		public void ShowPlaylistsGivesIdNameAndCount() {
			var output = new Run().WithLibrary().Tuner("", "show", "playlists");

			Assert.EndsWith("\n1:Library|3\n7:Mix|2\n", output);
		}

		[Fact]
		public void PlayerCommandsChangeTheKeptState() {
			var run = new Run().WithLibrary();

			Assert.EndsWith("E:  Unable to retrieve current track.\n", run.Tuner("", "show", "current"));
			Assert.EndsWith("E:  Command failed.\n", run.Tuner("", "play", "x"));

			run.Tuner("", "play", "102");
			Assert.Equal("102 Playing", PlayerState(run));
			Assert.EndsWith("\n" + TRACK_102 + "\n", run.Tuner("", "show", "current"));
			Assert.EndsWith("\n" + TRACK_102 + "\n", run.Tuner("", "current"));

			run.Tuner("", "pause");
			Assert.Equal("102 Paused", PlayerState(run));
			run.Tuner("", "playpause");
			Assert.Equal("102 Playing", PlayerState(run));
			run.Tuner("", "stop");
			Assert.Equal("102 Stopped", PlayerState(run));
			run.Tuner("", "prev");
			Assert.Equal("101 Stopped", PlayerState(run));
			run.Tuner("", "next");
			Assert.Equal("102 Stopped", PlayerState(run));
		}

		[Fact]
		public void ReplaceMovesPresentAndMissingFiles() {
			var run = new Run().WithLibrary();
			Directory.CreateDirectory(Path.Combine(run.Home, "n"));
			File.WriteAllText(Path.Combine(run.Home, "n", "a.mp3"), "a");
			File.WriteAllText(Path.Combine(run.Home, "n", "c.mp3"), "c");

			var output = run.Tuner("", "/y", "replace", "/m/", "/n/") + run.Tuner("", "/y", "replace", "/gone/", "/n/");

			Assert.Contains("Replacing file://" + run.Home + "/gone/c.mp3 ==> " + run.Home.Replace('/', '\\') + "\\n\\c.mp3\n", output);
			Assert.DoesNotContain("E:  ", output);
			output = run.Tuner("", "show", "locations");
			Assert.Contains("\n101:" + run.Home + "/n/a.mp3\n", output);
			Assert.Contains("\n102:" + run.Home + "/n/c.mp3\n", output);
		}

		[Fact]
		public void ReplaceWithNoSuchFileIsInvalid() {
			var run = new Run().WithLibrary();
			var library = File.ReadAllText(run.Library);

			var output = run.Tuner("", "/y", "replace", "/m/", "/nowhere/");

			Assert.EndsWith("E:  New location is invalid.\n", output);
			Assert.Equal(library, File.ReadAllText(run.Library));
		}

		[Fact]
		public void DeleteTrackRemovesNeighboursEverywhere() {
			var run = new Run().WithLibrary();

			var output = run.Tuner("", "/y", "delete", "track", "101", "102");

			Assert.EndsWith("\nDeleting 101:Björk|Debut|Ära\nDeleting 102:Nobody|Lost|Gone\n", output);
			Assert.EndsWith("I:  Creating iTunesApp object...\n", run.Tuner("", "show", "tracks"));
			Assert.EndsWith("\n1:Library|1\n7:Mix|0\n", run.Tuner("", "show", "playlists"));
		}

		static Run WithFiles(params String[] names) {
			var run = new Run();
			Directory.CreateDirectory(Path.Combine(run.Home, "m"));
			foreach (var name in names)
				File.WriteAllText(Path.Combine(run.Home, "m", name), name);
			return run;
		}

		[Fact]
		public void AddFolderAddsItsAudioFiles() {
			var run = WithFiles("a.mp3", "b.wav", "notes.txt");
			var m = run.Home + "/m/";

			var output = run.Tuner("", "add", "m");

			Assert.EndsWith("\nI:  Added " + m + "a.mp3\nI:  Added " + m + "b.wav\nE:  Unable to add " + m + "notes.txt\n", output);
			Assert.EndsWith("\n1:" + m + "a.mp3\n2:" + m + "b.wav\n", run.Tuner("", "show", "locations"));
		}

		[Fact]
		public void AddPatternAndNamesWrittenWithSlashes() {
			var run = WithFiles("a.mp3", "b.mp3", "c.wav");
			var m = run.Home + "/m/";

			var output = run.Tuner("", "add", "m/*.mp3") + run.Tuner("", "add", "m/c.wav", "m/a.mp3");

			Assert.EndsWith("\nI:  Added " + m + "a.mp3\nI:  Added " + m + "b.mp3\n" +
			                "I:  Creating iTunesApp object...\nI:  Added " + m + "c.wav\nI:  Added " + m + "a.mp3\n", output);
		}

		[Fact]
		public void DeletePlaylistAsksFirst() {
			var run = new Run().WithLibrary();
			var library = File.ReadAllText(run.Library);

			Assert.Contains("Deleting 7:Mix|2\nProceed (Y/N)?", run.Tuner("n", "delete", "playlist", "7"));
			Assert.Equal(library, File.ReadAllText(run.Library));

			// A non-numeric ID is reported and the IDs after it are still deleted.
			Assert.EndsWith("E:  Invalid argument.\nDeleting 7:Mix|2\n", run.Tuner("", "/y", "delete", "playlist", "x", "7"));
			Assert.EndsWith("\n1:Library|3\n", run.Tuner("", "show", "playlists"));
		}
	}
}
