/*
 * Command-line controller for the iTunes COM application. RealMain has ParseCommandline set the
 * quiet and auto-yes flags and pick a single command, then creates the COM object and dispatches
 * to one handler. Per-track commands pass a callback to ProcessTracks, which walks the library's
 * track collection and stops when a callback returns false. Commands that read or rewrite track
 * locations first call LoadiTunesLibrary. It fills _trackMap from the library's XML export, so a
 * track whose Location property is null can still be resolved. AddFiles expands file arguments
 * through FindFirstFileEx and FindNextFile, then hands the matches to the library one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

using iTunesLib;

namespace Tuner {
	class Program {
		// From various Win32 structures.

		internal const Int32 INVALID_HANDLE_VALUE = -1;
		/// <summary>
		/// Character count of WIN32_FIND_DATA.cFileName. The SizeConst that uses it must match the
		/// native layout, or the marshaller reads the struct at the wrong offsets.
		/// </summary>
		internal const Int32 MAX_PATH = 260;
		/// <summary>
		/// Character count of the short 8.3 name field cAlternate, which closes the native struct.
		/// </summary>
		internal const Int32 MAX_ALTERNATE = 14;

		/// <summary>
		/// Maps a track database ID to the Location text read from the XML library. It is null
		/// until LoadiTunesLibrary runs, so only handlers that RealMain calls after loading may
		/// read it.
		/// </summary>
		SortedDictionary<Int32, String> _trackMap;
		/// <summary>
		/// Set by InitializeiTunes. Every command handler uses it, which is why RealMain creates it
		/// before dispatching.
		/// </summary>
		iTunesApp _iTunes;
		/// <summary>
		/// Set by /Q. It silences ShowInfo but never ShowError.
		/// </summary>
		bool _quiet;
		/// <summary>
		/// Set by /Y. It skips the Y/N prompts in the replace and both delete handlers.
		/// </summary>
		bool _affirmative;

		#region P/Invoke

		// FINDEX_INFO_LEVELS

		internal enum FINDEX_INFO_LEVELS : Int32 {
			/// <summary>
			/// Standard level returns the full WIN32_FIND_DATA, short name included.
			/// </summary>
			FindExInfoStandard = 0,
			FindExInfoMaxInfoLevel = 1
		}

		// FINDEX_SEARCH_OPS

		internal enum FINDEX_SEARCH_OPS : Int32 {
			/// <summary>
			/// NameMatch filters by the name pattern alone, which is what AddFiles passes.
			/// </summary>
			NameMatch = 0,
			LimitToDirectories,
			LimitToDevices
		}

		// WIN32_FIND_DATA

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct WIN32_FIND_DATA {
			public FileAttributes dwFileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			public Int32 nFileSizeHigh;
			public Int32 nFileSizeLow;
			public UInt32 dwReserved0;
			public UInt32 dwReserved1;
			/// <summary>
			/// ByValTStr with SizeConst reserves an inline buffer of MAX_PATH characters, as in the
			/// native struct. The marshaller turns it into a String that ends at the first null
			/// character.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public String cFileName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ALTERNATE)]
			public String cAlternate;
		}

		/// <summary>
		/// Returns INVALID_HANDLE_VALUE when nothing matches or the path is invalid. SetLastError
		/// keeps the native error code for Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr FindFirstFileEx(
			String lpFileName,
			FINDEX_INFO_LEVELS fInfoLevelId,
			out WIN32_FIND_DATA lpFindFileData,
			FINDEX_SEARCH_OPS fSearchOp,
			IntPtr lpSearchFilter,
			UInt32 dwAdditionalFlags
		);

		/// <summary>
		/// Fills the struct with the next match and returns false when none remain, which ends the
		/// do-while loop in AddFiles.
		/// </summary>
		[DllImport("kernel32", CharSet = CharSet.Unicode)]
		internal static extern Boolean FindNextFile(
			IntPtr hFindFile,
			out WIN32_FIND_DATA lpFindFileData
		);

		/// <summary>
		/// Releases the search handle opened by FindFirstFileEx.
		/// </summary>
		[DllImport("kernel32")]
		internal static extern Boolean FindClose(IntPtr hFindFile);

		#endregion

		// Commands...

		void LoadiTunesLibrary() {
			// Any failure while reading, parsing or walking the XML is caught and reported.
			// _trackMap then keeps the entries added before the error, and the caller still goes
			// on to ProcessTracks.
			try {
				const string LOCATION = "Location";

				// Clear previous map - files may have been removed.

				_trackMap = new SortedDictionary<Int32, String>();

				ShowInfo("Loading XML Library...");

				// Asks the player for the path of its XML library export.
				var pathname = _iTunes.LibraryXMLPath;

				var iTunesXMLLibraryXMLDocument = new XmlDocument();
				// A null resolver stops Load from fetching any external DTD or entity the file
				// refers to.
				iTunesXMLLibraryXMLDocument.XmlResolver = null;

				using (var sr = new StreamReader(pathname)) {
					iTunesXMLLibraryXMLDocument.Load(sr);
				}

				// Selects every dict nested two levels inside other dicts, and the loop treats
				// each one as a track record. Each record's children are expected to alternate key
				// elements with their value elements.
				var nodes = iTunesXMLLibraryXMLDocument.SelectNodes("//dict/dict/dict");

				for (var i = 0; i < nodes.Count; ++i) {
					// Each record is scanned in two phases: first the Track ID key, then a
					// Location key after it. A Location that comes before Track ID is never seen,
					// and a record without a Location adds nothing.
					var index = 0;
					var location = "";

					var foundID = false;
					var foundLocation = false;

					for (var j = 0; j < nodes[i].ChildNodes.Count; ++j) {
						if (!foundID) {
							if (nodes[i].ChildNodes[j].Name == "key" &&
							    nodes[i].ChildNodes[j].InnerText == "Track ID") {
								// The value is the element right after the key. For example,
								// <key>Track ID</key><integer>1234</integer> gives index 1234. A
								// non-numeric value throws and ends the whole load.
								index = Int32.Parse(nodes[i].ChildNodes[j + 1].InnerText);
								foundID = true;
							}
						}
						else {
							if (!foundLocation) {
								if (nodes[i].ChildNodes[j].Name == "key" &&
								    nodes[i].ChildNodes[j].InnerText == LOCATION) {
									location = nodes[i].ChildNodes[j + 1].InnerText;
									// A repeated ID overwrites the earlier location. The break
									// ends the scan of this record.
									_trackMap[index] = location;
									break;
								}
							}
						}
					}
				}
			}
			catch (Exception) {
				ShowError("Unable to load XML library.");
			}
		}

		/// <summary>
		/// Returns false, after reporting, when activation throws or yields null. RealMain then
		/// stops before any command runs.
		/// </summary>
		bool InitializeiTunes() {
			try {
				ShowInfo("Creating iTunesApp object...");

				// GetTypeFromCLSID builds a COM wrapper type from the class ID. The cast below
				// queries the created object for the ComImport interface.
				var iTunesAppType = Type.GetTypeFromCLSID(new Guid("DC0C2640-1415-4644-875C-6F4D769839BA"));

				_iTunes = (iTunesApp)Activator.CreateInstance(iTunesAppType);

				if (_iTunes == null)
					return false;
			}
			catch (Exception) {
				ShowError("Unable to create iTunesApp object.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Calls processor once per library track until it returns false. The library collection is
		/// 1-based, so the index runs from 1 to Count inclusive. A track the processor deletes
		/// shifts the later ones down, so the index then stays and Count drops by one.
		/// </summary>
		void ProcessTracks(Func<IITTrack, String[], bool> processor, String[] arguments) {
			try {
				IITLibraryPlaylist library;

				// Each COM step has its own catch, so the message names the step that failed. The
				// outer catch covers errors raised while indexing the collection or inside a
				// processor.
				try {
					library = _iTunes.LibraryPlaylist;
				}
				catch (Exception) {
					ShowError("Unable to retrieve library.");
					return;
				}

				IITTrackCollection trackCollection;

				try {
					trackCollection = library.Tracks;
				}
				catch (Exception) {
					ShowError("Unable to get library's track collection.");
					return;
				}

				for (int trackCount = trackCollection.Count, index = 1; index <= trackCount;) {
					var track = trackCollection[index];

					if (!processor(track, arguments))
						break;

					// Count is re-read after every call. Example: with Count 10 and index 4, if
					// the processor deletes track 4, Count becomes 9 and trackCount drops to 9.
					// Index stays 4, so the track that moved into slot 4 is visited next.
					if (trackCollection.Count < trackCount)
						--trackCount;
					else
						++index;
				}
			}
			catch (Exception) {
				ShowError("Unable to enumerate library.");
			}
		}

		/// <summary>
		/// Turns each argument into a list of full file paths, then adds them to the library one at
		/// a time. Each success or failure is reported, and one failed file does not stop the rest.
		/// </summary>
		void AddFiles(String[] arguments) {
			IITLibraryPlaylist library;

			try {
				library = _iTunes.LibraryPlaylist;
			}
			catch (Exception) {
				ShowError("Unable to retrieve library.");
				return;
			}

			foreach (var arg in arguments) {
				var filespec = arg;

				// A plain name is made absolute, and a directory gets \*.* appended so that its
				// files are listed. For example, Music run from C:\Data becomes C:\Data\Music\*.*.
				// An argument with a wildcard goes to the search as typed.
				if (!filespec.Contains('*') &&
				    !filespec.Contains('?')) {
					filespec = Path.GetFullPath(arg);

					if (Directory.Exists(filespec))
						filespec += "\\*.*";
				}

				// At most 255 matches are collected per argument. The search loop stops once the
				// buffer is full.
				var files = new String[255];
				int fileCount = 0;

				WIN32_FIND_DATA fd;

				var hFile = FindFirstFileEx(filespec, FINDEX_INFO_LEVELS.FindExInfoStandard, out fd, FINDEX_SEARCH_OPS.NameMatch,
				                            IntPtr.Zero, 0);

				// A pattern with no matches, or a missing file, gives INVALID_HANDLE_VALUE, and
				// nothing is added or printed for that argument.
				if (hFile != (IntPtr)INVALID_HANDLE_VALUE) {
					do {
						var fileName = fd.cFileName;

						// Ignore directories

						if (fileName.EndsWith("."))
							continue;

						// cFileName holds only the bare name, so the directory part of filespec, up
						// to its last backslash or slash, is put back in front. With filespec
						// "C:\Music\*.mp3" and a match "a.mp3", the result is "C:\Music\a.mp3".
						var separator = filespec.LastIndexOfAny(new[] { '\\', '/' });
						if (separator != -1) {
							fileName = filespec.Substring(0, separator + 1) + fileName;
						}

						// Resolves a relative directory part against the current directory and
						// normalises the joined path.
						fileName = Path.GetFullPath(fileName);
						files[fileCount++] = fileName;

						if (fileCount == 255)
							break;
					} while (FindNextFile(hFile, out fd));

					// Closed only after a successful FindFirstFileEx, the one case in which a
					// handle is open.
					FindClose(hFile);
				}

				for (int index = 0; index < fileCount; ++index) {
					var path = files[index];

					try {
						// A null status is treated the same as a thrown error: the file is
						// reported and skipped.
						var operationStatus = library.AddFile(path);

						if (operationStatus == null) {
							ShowError("Unable to add " + path);
							continue;
						}

						// Polls until the import finishes, so "Added" is printed after completion
						// and the next file starts after this one.
						while (operationStatus.InProgress)
							;

						ShowInfo("Added " + path);
					}
					catch (Exception) {
						ShowError("Unable to add " + path);
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Scans the library for the track whose database ID equals the single argument. PlayTrack
		/// returns false once it finds it, so the scan stops there.
		/// </summary>
		void Play(String[] arguments) {
			ProcessTracks(PlayTrack, arguments);
		}

		/// <summary>
		/// Returns true to keep scanning. A non-numeric ID throws on the first track, reports
		/// "Command failed." and stops the scan. An ID that matches no track ends the scan
		/// silently.
		/// </summary>
		bool PlayTrack(IITTrack track, String[] arguments) {
			try {
				var id = Int32.Parse(arguments[0]);
				if (track.TrackDatabaseID == id) {
					track.Play();
					return false;
				}
			}
			catch (Exception) {
				ShowError("Command failed.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Pause, PlayPause, Stop, Back and Forward each forward one transport call to the player
		/// and report a failure instead of throwing.
		/// </summary>
		void Pause() {
			try {
				_iTunes.Pause();
			}
			catch (Exception) {
				ShowError("Command failed.");
			}
		}

		void PlayPause() {
			try {
				_iTunes.PlayPause();
			}
			catch (Exception) {
				ShowError("Command failed.");
			}
		}

		void Stop() {
			try {
				_iTunes.Stop();
			}
			catch (Exception) {
				ShowError("Command failed.");
			}
		}

		void Back() {
			try {
				_iTunes.BackTrack();
			}
			catch (Exception) {
				ShowError("Command failed.");
			}
		}

		void Forward() {
			try {
				_iTunes.NextTrack();
			}
			catch (Exception) {
				ShowError("Command failed.");
			}
		}

		/// <summary>
		/// Prints the current track in the same line format as show tracks, through ListTrackInfo
		/// with no arguments. A current track that is not a file track prints nothing.
		/// </summary>
		void ShowCurrentTrack() {
			var currentTrack = _iTunes.CurrentTrack;

			if (currentTrack == null) {
				ShowError("Unable to retrieve current track.");
				return;
			}

			ListTrackInfo(currentTrack, null);
		}

		/// <summary>
		/// Prints one id:name|count line per playlist of the library source. The collection is
		/// indexed from 1, and when one playlist fails it is reported and the rest still print.
		/// </summary>
		void ShowPlaylists() {
			IITPlaylistCollection playlistCollection;

			try {
				playlistCollection = _iTunes.LibrarySource.Playlists;
			}
			catch (Exception) {
				ShowError("Unable to get playlists collection.");
				return;
			}

			for (int playlistCount = playlistCollection.Count, index = 1; index <= playlistCount; ++index) {
				try {
					var playlist = playlistCollection[index];

					Console.WriteLine(playlist.playlistID + ":" + playlist.Name + '|' +
					                  playlist.Tracks.Count);
				}
				catch (Exception) {
					ShowError("Unable to get playlist for display.");
				}
			}
		}

		/// <summary>
		/// arguments[0] is the word playlist, so IDs start at index 1. Each ID is parsed and looked
		/// up on its own, and a non-numeric one is reported and skipped.
		/// </summary>
		void DeletePlaylist(String[] arguments) {
			for (int index = 1; index < arguments.Count(); ++index) {
				Int32 playlistID;

				if (!Int32.TryParse(arguments[index], out playlistID)) {
					ShowError("Invalid argument.");
					continue;
				}

				IITPlaylistCollection playlistCollection;

				try {
					// Fetched anew for each ID, so a deletion made for an earlier ID is reflected
					// in the next lookup.
					playlistCollection = _iTunes.LibrarySource.Playlists;
				}
				catch (Exception) {
					ShowError("Unable to get playlists collection.");
					break;
				}

				for (int playlistCount = playlistCollection.Count, position = 1; position <= playlistCount; ++position) {
					try {
						var playlist = playlistCollection[position];

						// Matching stops at the first playlist with this ID, whether it was
						// deleted or the prompt was declined. Either way the outer loop moves on
						// to the next ID.
						if (playlist.playlistID == playlistID) {
							Console.WriteLine("Deleting {0}:{1}|{2}", playlistID, playlist.Name, playlist.Tracks.Count);

							if (!_affirmative) {
								Console.Write("Proceed (Y/N)?  ");
								ConsoleKeyInfo keyInfo = Console.ReadKey();
								// Overwrites the prompt with spaces and returns the cursor, so the
								// next output starts on a clean line.
								Console.Write("\r                 \r");

								// Only y or Y confirms; any other key cancels.
								if (keyInfo.KeyChar.ToString().ToLower() != "y")
									break; // abort
							}

							playlist.Delete();
							break;
						}
					}
					catch (Exception) {
						ShowError("Unable to get playlist for deletion.");
					}
				}
			}
		}

		/// <summary>
		/// Prints id:location for each file track, taking the Location property first and falling
		/// back to the XML map when it is null. Always returns true, so every track is visited even
		/// after an error.
		/// </summary>
		bool ListTrackLocation(IITTrack track, String[] arguments) {
			try {
				// Non-file tracks are skipped without output.
				if (track.Kind != ITTrackKind.ITTrackKindFile)
					return true;

				// The cast asks the COM object for the file-track interface; null means it does
				// not provide one.
				var file = track as IITFileOrCDTrack;

				if (file == null) {
					ShowError(String.Format("No corresponding file object for {0}|{1}|{2}", track.Artist, track.Album,
					                        track.Name));
					return true;
				}

				var location = file.Location;

				if (location != null) {
					Console.WriteLine(track.TrackDatabaseID + ":" + location);
				}
				else {
					String mappedLocation;
					if (_trackMap.TryGetValue(track.TrackDatabaseID, out mappedLocation)) {
						Console.WriteLine(track.TrackDatabaseID + ":" + mappedLocation);
					}
					else {
						ShowError(String.Format("No location for {0}:{1}|{2}|{3}", track.TrackDatabaseID, track.Artist,
						                        track.Album, track.Name));
					}
				}
			}
			catch (Exception) {
				ShowError("Error retrieving track.");
			}

			return true;
		}

		/// <summary>
		/// Rewrites a file track's location by ordinal, case-sensitive replacement of arguments[0]
		/// with arguments[1]. The source is the Location property, or the mapped XML location when
		/// the property is null. A track whose text is unchanged is left alone without a prompt.
		/// Returns true in every case, so the scan covers the whole library.
		/// </summary>
		bool ReplaceTrackLocation(IITTrack track, String[] arguments) {
			try {
				if (track.Kind != ITTrackKind.ITTrackKindFile)
					return true;

				var file = track as IITFileOrCDTrack;

				if (file == null) {
					ShowError(String.Format("No corresponding file object for {0}|{1}|{2}", track.Artist, track.Album,
					                        track.Name));
					return true;
				}

				var sourceURL = file.Location;

				if (sourceURL == null) {
					if (!_trackMap.TryGetValue(track.TrackDatabaseID, out sourceURL)) {
						ShowError(String.Format("No location for {0}|{1}|{2}", track.Artist, track.Album, track.Name));
						return true;
					}
				}

				var targetURL = sourceURL.Replace(arguments[0], arguments[1]);

				// Cocoa-produced URLs for files have the form...
				//
				//   file://localhost/C:/Users/Xyzzy/AppData/Local/iTunes/iTunes%20Media/Music/...other stuff.../track.mp3
				//   file://localhost/Z:/iTunes%20Library/Someone%20Other's/Music/...other stuff.../track.mp3

				if (sourceURL != targetURL) {
					if (sourceURL.StartsWith("file://")) {
						if (targetURL.StartsWith("file://")) targetURL = targetURL.Substring(7);
						if (targetURL.StartsWith("localhost/")) targetURL = targetURL.Substring(10);
						targetURL = Uri.UnescapeDataString(targetURL);
						targetURL = targetURL.Replace('/', '\\');
					}

					// The source is printed as found, the target as converted.
					Console.WriteLine("Replacing " + sourceURL + " ==> " + targetURL);

					if (!_affirmative) {
						Console.Write("Proceed (Y/N)?  ");
						ConsoleKeyInfo keyInfo = Console.ReadKey();
						Console.Write("\r                 \r");

						if (keyInfo.KeyChar.ToString().ToLower() != "y")
							return true; // abort
					}

					try {
						file.Location = targetURL;
					}
					catch (ArgumentException) {
						ShowError("New location is invalid.");
					}
					catch (Exception) {
						ShowError("Unable to change location.");
					}
				}
			}
			catch (Exception) {
				ShowError("Unable to change location.");
			}

			return true;
		}

		/// <summary>
		/// arguments[0] is the word track, and every later entry is a track ID compared against
		/// this track. A non-numeric ID throws, and the error is reported. Because true is still
		/// returned, the scan moves on to the next track.
		/// </summary>
		bool DeleteTracks(IITTrack track, String[] arguments) {
			try {
				// Delete the track if its ID is in the argument list.

				for (int index = 1; index < arguments.Count(); ++index) {
					var trackID = Int32.Parse(arguments[index]);

					if (track.TrackDatabaseID == trackID) {
						Console.WriteLine("Deleting {0}:{1}|{2}|{3}", trackID, track.Artist, track.Album, track.Name);

						if (!_affirmative) {
							Console.Write("Proceed (Y/N)?  ");
							ConsoleKeyInfo keyInfo = Console.ReadKey();
							Console.Write("\r                 \r");

							if (keyInfo.KeyChar.ToString().ToLower() != "y")
								return true; // abort
						}

						// ProcessTracks then sees Count drop and keeps its index, so the track
						// that slid into this slot is checked next.
						track.Delete();
					}
				}
			}
			catch (Exception) {
				ShowError("Unable to delete tracks.");
			}

			return true;
		}

		/// <summary>
		/// Prints id:artist|album|name|year|m:ss|rating for a file track. A failure is reported and
		/// returns false, which stops ProcessTracks at that track.
		/// </summary>
		bool ListTrackInfo(IITTrack track, String[] arguments) {
			try {
				if (track.Kind != ITTrackKind.ITTrackKindFile)
					return true;

				// Duration is split into minutes and seconds, with D2 padding the seconds. For
				// example, 245 gives 4:05.
				var duration = String.Format("{0}:{1}", track.Duration / 60, (track.Duration % 60).ToString("D2"));

				Console.WriteLine(track.TrackDatabaseID + ":" + track.Artist + '|' + track.Album + '|' + track.Name + '|' +
				                  track.Year + '|' + duration + '|' +
				                  track.Rating);
			}
			catch (Exception) {
				ShowError("Unable to retrieve track information.");
				return false;
			}

			return true;
		}

		// Support...

		void ShowInfo(String s) {
			if (!_quiet) Console.WriteLine("I:  " + s);
		}

		/// <summary>
		/// Both helpers write to standard output; only the I: and E: prefixes tell the two kinds of
		/// message apart.
		/// </summary>
		void ShowError(String s) {
			Console.WriteLine("E:  " + s);
		}

		/// <summary>
		/// Options starting with / may precede the command and set flags. The first other word is
		/// the command, its arguments are all the words after it, and parsing then stops. Returns
		/// false for an unknown option or command or a wrong argument count, each with a message,
		/// and silently when only options were given.
		/// </summary>
		bool ParseCommandline(String[] args, out String command, out String[] arguments) {
			command = null;
			arguments = null;

			for (int index = 0; index < args.Count(); ++index) {
				// Options:  /Q = quiet, /Y = yes to prompts.

				if (args[index][0] == '/') {
					switch (args[index].Substring(1).ToLower()) {
						case "q":
							_quiet = true;
							continue;

						case "y":
							_affirmative = true;
							continue;

						default:
							ShowError("Invalid option.");
							return false;
					}
				}

				// Command...

				command = args[index].ToLower();

				// The command was lowercased above, so Show and SHOW are both accepted.
				string[] validCommands = {
					"show", "replace", "delete", "add", "play", "pause",
					"playpause", "stop", "prev", "next", "current"
				};

				if (Array.IndexOf(validCommands, command) == -1) {
					ShowError("Invalid command.");
					return false;
				}

				// One argument...

				if (command == "show") {
					// args.Count() - index counts the command word plus what follows it, so 2
					// means exactly one argument. For Tuner /Q show tracks, index is 1 and 3 - 1 =
					// 2.
					if (args.Count() - index != 2) {
						ShowError("Command requires a single argument.");
						return false;
					}

					arguments = new String[1];
					// Lowercased here so that RealMain's switch can compare the subcommand
					// directly.
					arguments[0] = args[index + 1].ToLower();

					switch (arguments[0]) {
						case "tracks":
						case "locations":
						case "current":
						case "playlists":
							break;

						default:
							ShowError("Invalid command.");
							return false;
					}
				}

				// Two arguments...

				else if (command == "replace") {
					if (args.Count() - index != 3) {
						ShowError("Command requires two arguments.");
						return false;
					}

					arguments = new String[2];
					// The replace arguments keep their case because the replacement is
					// case-sensitive.
					arguments[0] = args[index + 1];
					arguments[1] = args[index + 2];
				}

				// Several arguments - one or more track IDs...

				else if (command == "delete") {
					// Needs the kind word and at least one ID, so at least 3 words counting the
					// command.
					if (args.Count() - index < 3) {
						ShowError("Command requires an indicator and at least one ID.");
						return false;
					}

					switch (args[index + 1].ToLower()) {
						case "track":
						case "playlist":
							break;

						default:
							ShowError("Invalid argument.");
							return false;
					}

					// Copies everything after the command, kind word included, so the handlers
					// read IDs from index 1. For example, delete track 5 7 gives {track, 5, 7}.
					arguments = new String[args.Count() - (index + 1)];

					for (int count = index + 1; count < args.Count(); ++count) {
						arguments[count - (index + 1)] = args[count];
					}
				}

				// Several arguments - one or more filenames...

				else if (command == "add") {
					if (args.Count() - index < 2) {
						ShowError("Command requires at least one filename or wildcard.");
						return false;
					}

					arguments = new String[args.Count() - (index + 1)];

					for (int count = index + 1; count < args.Count(); ++count) {
						arguments[count - (index + 1)] = args[count];
					}
				}

				// One argument (numeric)...

				else if (command == "play") {
					if (args.Count() - index != 2) {
						ShowError("Command requires a single argument.");
						return false;
					}

					arguments = new String[1];
					// PlayTrack later parses this value as an integer.
					arguments[0] = args[index + 1].ToLower();
				}

				// No arguments...

				else if (command == "pause" || command == "playpause" || command == "stop" ||
				         command == "prev" || command == "next" || command == "current") {
					if (args.Count() - index != 1) {
						ShowError("Command takes no arguments.");
						return false;
					}
				}

				// Everything after the command has been consumed or rejected, so only the first
				// command word is handled.
				break;
			}

			// Was a command given?

			if (command == null)
				return false;

			return true;
		}

		void RealMain(String[] args) {
			// UTF-8 output lets track names with non-ASCII characters print intact.
			Console.OutputEncoding = System.Text.Encoding.UTF8;

			String command;
			String[] arguments;

			// Parsing comes before InitializeiTunes, so a usage error never touches COM.
			if (args.Count() < 1 || !ParseCommandline(args, out command, out arguments)) {
				ShowUsage();
				return;
			}

			if (!InitializeiTunes()) {
				ShowError("iTunes Application unavailable.");
				return;
			}

			// locations and replace load the XML map first because their handlers fall back to it
			// for tracks whose Location is null.
			switch (command) {
				case "show":
					switch (arguments[0]) {
						case "locations":
							LoadiTunesLibrary();
							ProcessTracks(ListTrackLocation, arguments);
							return;

						case "tracks":
							ProcessTracks(ListTrackInfo, arguments);
							return;

						case "current":
							ShowCurrentTrack();
							return;

						case "playlists":
							ShowPlaylists();
							return;
					}

					return;

				case "replace":
					LoadiTunesLibrary();
					ProcessTracks(ReplaceTrackLocation, arguments);
					return;

				case "delete":
					// delete track visits every library track through ProcessTracks, while delete
					// playlist searches the playlist collection directly.
					switch (arguments[0].ToLower()) {
						case "track":
							ProcessTracks(DeleteTracks, arguments);
							return;

						case "playlist":
							DeletePlaylist(arguments);
							return;
					}

					return;

				case "add":
					AddFiles(arguments);
					return;

				case "play":
					Play(arguments);
					return;

				case "pause":
					Pause();
					return;

				case "playpause":
					PlayPause();
					return;

				case "stop":
					Stop();
					return;

				case "prev":
					Back();
					return;

				case "next":
					Forward();
					return;

				// The bare current command and show current both lead to ShowCurrentTrack.
				case "current":
					ShowCurrentTrack();
					return;
			}

			ShowUsage();
		}

		/// <summary>
		/// Prints the help text. Command names appear in mixed case here, while ParseCommandline
		/// accepts any case.
		/// </summary>
		void ShowUsage() {
			Console.WriteLine("Tuner v1.0 Copyright © 2015 Quaranor\n");

			Console.WriteLine("Usage:  Tuner {options} [command] {arguments}\n");

			Console.WriteLine(" options:");

			Console.WriteLine("    /Q            - quiet, suppresses informational output.");
			Console.WriteLine("    /Y            - automatically answers yes to any prompts.");
			Console.WriteLine();

			Console.WriteLine(" commands:");

			Console.WriteLine("    Show          - requires one of:" +
			                  "\n        locations - prints ID and location of each track." +
			                  "\n           tracks - prints ID, Artist, Album, Name, Year, Length, and Rating of" +
			                  "\n                    each track.  Fields are separated by vertical bars." +
			                  "\n          current - prints Artist, Album, and Name of the current track." +
			                  "\n        playlists - prints ID, name, and track count of each playlist.\n");
			Console.WriteLine("    Replace       - search & replace track locations.  Replaces any instance of" +
			                  "\n                    the first agument with the second argument.");
			Console.WriteLine("    Add           - adds file(s) to library.  Accepts one or more filenames or" +
			                  "\n                    patterns.");
			Console.WriteLine("    Delete        - requires two or more of:" +
			                  "\n            track - requires one or more track IDs." +
			                  "\n         playlist - requires a single playlist ID.\n");
			Console.WriteLine("    Play          - requires a single track ID.  Plays the track.");
			Console.WriteLine("    Pause         - pauses playback.");
			Console.WriteLine("    PlayPause     - toggles between play and pause.");
			Console.WriteLine("    Stop          - stops playback.");
			Console.WriteLine("    Prev          - moves to the beginning of the current track, or to the" +
			                  "\n                    previous track.");
			Console.WriteLine("    Next          - skips to the next track.");

			Console.WriteLine();
		}

		/// <summary>
		/// Everything runs on one instance because the handlers share the fields set during parsing
		/// and initialisation.
		/// </summary>
		static void Main(string[] args) {
			var self = new Program();
			self.RealMain(args);
		}
	}
}
