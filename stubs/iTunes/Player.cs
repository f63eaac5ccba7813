// Stand-in for the iTunes player, created through COM activation by stubs/ole32.c. It plays no
// audio: it keeps the library and the player state in the library file it names as LibraryXMLPath
// (a plist) and does to them what Program asks, writing the file back after every change.

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using iTunesLib;

namespace iTunes {
	/// <summary>
	/// The application object, which is also the library's source of playlists. IiTunes comes
	/// first: iTunesApp shares its IID, and COM hands out the first interface listed for an IID.
	/// </summary>
	public class Player : IiTunes, iTunesApp, IITSource {
		const String EMPTY = "<plist version=\"1.0\"><dict><key>Tracks</key><dict/><key>Playlists</key><array><dict>" +
		                     "<key>Name</key><string>Library</string><key>Playlist ID</key><integer>1</integer>" +
		                     "<key>Playlist Items</key><array/></dict></array></dict></plist>";

		readonly XmlDocument _document = new XmlDocument { XmlResolver = null };

		public Player() {
			if (File.Exists(LibraryXMLPath))
				_document.Load(LibraryXMLPath);
			else
				_document.LoadXml(EMPTY);
		}

		public String LibraryXMLPath {
			get {
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes",
				                    "iTunes Music Library.xml");
			}
		}

		internal XmlNode Root {
			get { return _document.SelectSingleNode("/plist/dict"); }
		}

		internal XmlNode TrackDicts {
			get { return Value(Root, "Tracks"); }
		}

		internal List<Track> Tracks {
			get { return TrackDicts.SelectNodes("dict").Cast<XmlNode>().Select(dict => new Track(this, dict)).ToList(); }
		}

		internal List<Playlist> PlaylistList {
			get {
				return Value(Root, "Playlists").SelectNodes("dict").Cast<XmlNode>()
				                               .Select(dict => new Playlist(this, dict)).ToList();
			}
		}

		internal void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(LibraryXMLPath));
			_document.Save(LibraryXMLPath);
		}

		// The plist keeps each value as the element right after its <key>.

		internal static XmlNode Value(XmlNode dict, String key) {
			var node = dict.SelectNodes("key").Cast<XmlNode>().FirstOrDefault(k => k.InnerText == key);
			return node == null ? null : node.NextSibling;
		}

		internal static String Text(XmlNode dict, String key) {
			var value = Value(dict, key);
			return value == null ? null : value.InnerText;
		}

		internal static Int32 Integer(XmlNode dict, String key) {
			return Int32.Parse(Text(dict, key) ?? "0");
		}

		internal static void Set(XmlNode dict, String key, String type, String text) {
			var value = Value(dict, key);
			if (value == null) {
				dict.AppendChild(dict.OwnerDocument.CreateElement("key")).InnerText = key;
				value = dict.AppendChild(dict.OwnerDocument.CreateElement(type));
			}
			value.InnerText = text;
		}

		// The player's state: the targeted track, and Stopped, Playing or Paused.

		Int32 TargetID {
			get { return Integer(Root, "Player Track ID"); }
		}

		String State {
			get { return Text(Root, "Player State") ?? "Stopped"; }
		}

		internal void Target(Int32 trackID, String state) {
			Set(Root, "Player Track ID", "integer", trackID.ToString());
			Set(Root, "Player State", "string", state);
			Save();
		}

		public IITTrack CurrentTrack {
			get { return Tracks.FirstOrDefault(track => track.TrackDatabaseID == TargetID); }
		}

		public void Pause() {
			if (State == "Playing")
				Target(TargetID, "Paused");
		}

		public void PlayPause() {
			var track = CurrentTrack ?? Tracks.FirstOrDefault();
			if (track != null)
				Target(track.TrackDatabaseID, State == "Playing" ? "Paused" : "Playing");
		}

		public void Stop() {
			Target(TargetID, "Stopped");
		}

		public void NextTrack() {
			Skip(1);
		}

		public void BackTrack() {
			Skip(-1);
		}

		/// <summary>
		/// Targets the track that far from the current one in library order, staying put at
		/// either end; the state is kept.
		/// </summary>
		void Skip(Int32 step) {
			var tracks = Tracks;
			var index = tracks.FindIndex(track => track.TrackDatabaseID == TargetID);
			if (index != -1 && index + step >= 0 && index + step < tracks.Count)
				Target(tracks[index + step].TrackDatabaseID, State);
		}

		public IITSource LibrarySource {
			get { return this; }
		}

		public IITLibraryPlaylist LibraryPlaylist {
			get { return PlaylistList[0]; }
		}

		public IITPlaylistCollection Playlists {
			get { return new PlaylistCollection(this); }
		}
	}

	/// <summary>
	/// The library's playlists, the library playlist first; 1-based, read anew on each call.
	/// </summary>
	public class PlaylistCollection : IITPlaylistCollection {
		readonly Player _player;

		public PlaylistCollection(Player player) {
			_player = player;
		}

		public Int32 Count {
			get { return _player.PlaylistList.Count; }
		}

		public IITPlaylist this[Int32 Index] {
			get { return _player.PlaylistList[Index - 1]; }
		}

		public IEnumerator GetEnumerator() {
			return _player.PlaylistList.GetEnumerator();
		}
	}

	/// <summary>
	/// Tracks, 1-based, read anew on each call, so a deletion shows at once.
	/// </summary>
	public class TrackCollection : IITTrackCollection {
		readonly Func<List<Track>> _tracks;

		public TrackCollection(Func<List<Track>> tracks) {
			_tracks = tracks;
		}

		public Int32 Count {
			get { return _tracks().Count; }
		}

		public IITTrack this[Int32 Index] {
			get { return _tracks()[Index - 1]; }
		}

		public IEnumerator GetEnumerator() {
			return _tracks().GetEnumerator();
		}
	}

	/// <summary>
	/// A playlist's dict. The first one is the library playlist, which holds every track.
	/// </summary>
	public class Playlist : IITLibraryPlaylist {
		readonly Player _player;
		readonly XmlNode _dict;

		public Playlist(Player player, XmlNode dict) {
			_player = player;
			_dict = dict;
		}

		bool IsLibrary {
			get { return _dict.ParentNode.SelectSingleNode("dict") == _dict; }
		}

		public String Name {
			get { return Player.Text(_dict, "Name"); }
			set {
				Player.Set(_dict, "Name", "string", value);
				_player.Save();
			}
		}

		public Int32 playlistID {
			get { return Player.Integer(_dict, "Playlist ID"); }
		}

		/// <summary>
		/// The library playlist's tracks in the file's order; another's, its items still in the
		/// library.
		/// </summary>
		public IITTrackCollection Tracks {
			get {
				return new TrackCollection(() => {
					var tracks = _player.Tracks;
					if (IsLibrary)
						return tracks;
					// A playlist with no Playlist Items has no dict inside its own.
					return (Player.Value(_dict, "Playlist Items") ?? _dict).SelectNodes("dict").Cast<XmlNode>()
						.Select(item => tracks.FirstOrDefault(track => track.TrackDatabaseID == Player.Integer(item, "Track ID")))
						.Where(track => track != null).ToList();
				});
			}
		}

		public void Delete() {
			if (IsLibrary)
				throw new InvalidOperationException("The library playlist cannot be deleted.");
			_dict.ParentNode.RemoveChild(_dict);
			_player.Save();
		}

		/// <summary>
		/// Adds an existing audio file as a File track named after it, with the next free Track ID;
		/// returns null for anything else.
		/// </summary>
		public IITOperationStatus AddFile(String filePath) {
			var path = filePath.Replace('\\', '/');
			if (!File.Exists(path) ||
			    Array.IndexOf(new[] { ".mp3", ".m4a", ".aac", ".wav", ".aif", ".aiff" }, Path.GetExtension(path).ToLower()) == -1)
				return null;

			var id = (_player.Tracks.Select(track => track.TrackDatabaseID).DefaultIfEmpty(0).Max() + 1).ToString();
			_player.TrackDicts.AppendChild(_dict.OwnerDocument.CreateElement("key")).InnerText = id;
			var dict = _player.TrackDicts.AppendChild(_dict.OwnerDocument.CreateElement("dict"));
			Player.Set(dict, "Track ID", "integer", id);
			Player.Set(dict, "Name", "string", Path.GetFileNameWithoutExtension(path));
			Player.Set(dict, "Track Type", "string", "File");
			new Track(_player, dict).Location = path;
			return new OperationStatus();
		}
	}

	/// <summary>
	/// An add that has finished.
	/// </summary>
	public class OperationStatus : IITOperationStatus {
		public bool InProgress {
			get { return false; }
		}
	}

	/// <summary>
	/// A track's dict in the library's Tracks dict.
	/// </summary>
	public class Track : IITFileOrCDTrack {
		readonly Player _player;
		readonly XmlNode _dict;

		public Track(Player player, XmlNode dict) {
			_player = player;
			_dict = dict;
		}

		String Text(String key) {
			return Player.Text(_dict, key);
		}

		void Set(String key, String type, String text) {
			Player.Set(_dict, key, type, text);
			_player.Save();
		}

		public Int32 TrackDatabaseID {
			get { return Player.Integer(_dict, "Track ID"); }
		}

		public String Name {
			get { return Text("Name"); }
			set { Set("Name", "string", value); }
		}

		public String Artist {
			get { return Text("Artist"); }
			set { Set("Artist", "string", value); }
		}

		public String Album {
			get { return Text("Album"); }
			set { Set("Album", "string", value); }
		}

		public Int32 Year {
			get { return Player.Integer(_dict, "Year"); }
			set { Set("Year", "integer", value.ToString()); }
		}

		public Int32 Rating {
			get { return Player.Integer(_dict, "Rating"); }
			set { Set("Rating", "integer", value.ToString()); }
		}

		/// <summary>
		/// Whole seconds; the file keeps milliseconds.
		/// </summary>
		public Int32 Duration {
			get { return Player.Integer(_dict, "Total Time") / 1000; }
		}

		public ITTrackKind Kind {
			get { return Text("Track Type") == "File" ? ITTrackKind.ITTrackKindFile : ITTrackKind.ITTrackKindURL; }
		}

		/// <summary>
		/// The file's path, or null when the file is missing. A new location must name an existing
		/// file; backslashes count as separators.
		/// </summary>
		public String Location {
			get {
				var url = Text("Location");
				var path = url == null ? null : new Uri(url).LocalPath;
				return path != null && File.Exists(path) ? path : null;
			}
			set {
				var path = value == null ? null : value.Replace('\\', '/');
				if (path == null || !File.Exists(path))
					throw new ArgumentException("No such file: " + value);
				Set("Location", "string", new Uri(Path.GetFullPath(path)).AbsoluteUri);
			}
		}

		public void Play() {
			_player.Target(TrackDatabaseID, "Playing");
		}

		/// <summary>
		/// Removes the track from the library and from every playlist.
		/// </summary>
		public void Delete() {
			var id = TrackDatabaseID;
			// The root's array is Playlists; a playlist's array is its Playlist Items.
			foreach (var item in _player.Root.SelectNodes("array/dict/array/dict").Cast<XmlNode>()
			                            .Where(item => Player.Integer(item, "Track ID") == id).ToList())
				item.ParentNode.RemoveChild(item);
			if (_dict.PreviousSibling != null && _dict.PreviousSibling.Name == "key")
				_dict.ParentNode.RemoveChild(_dict.PreviousSibling);
			_dict.ParentNode.RemoveChild(_dict);
			_player.Save();
		}
	}
}
