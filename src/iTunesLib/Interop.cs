/*
 * COM interfaces and one enum through which Tuner drives the player. Each interface carries its
 * COM GUID and is marked ComImport with TypeIdentifier, which makes it type-equivalent to the
 * library's own definition. Each member carries its dispatch ID. The application object iTunesApp
 * exposes the library source and the library playlist. From these come the playlist and track
 * collections, whose items are IITPlaylist and IITTrack. IITFileOrCDTrack adds the Location of a
 * file track.
 */
using System;
using System.Runtime.InteropServices;

namespace iTunesLib {
	/// <summary>
	/// Program reaches this interface by casting an IITTrack. It reads Location for listing and
	/// replacing, and sets it when replacing, treating a null value as unknown.
	/// </summary>
	[Guid("00D7FE99-7868-4CC7-AD9E-ACFD70D09566")]
	[ComImport]
	[TypeIdentifier]
	public interface IITFileOrCDTrack : IITTrack, IITObject {
		string Location {
			[DispId(1610874880)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[DispId(1610874880)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}

	[Guid("53AE1704-491C-4289-94A0-958815675A3D")]
	[TypeIdentifier]
	[ComImport]
	public interface IITLibraryPlaylist : IITPlaylist, IITObject {
		IITTrackCollection Tracks {
			[DispId(1610809358)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Program polls the returned status through InProgress and treats a null return as a
		/// failed add.
		/// </summary>
		[DispId(1610874880)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IITOperationStatus AddFile([In][MarshalAs(UnmanagedType.BStr)] string filePath);
	}

	/// <summary>
	/// Declares no members. It serves as the common base of the track, playlist and source
	/// interfaces.
	/// </summary>
	[Guid("9FAB0E27-70D7-4E3A-9965-B0C8B8869BB6")]
	[TypeIdentifier]
	[ComImport]
	public interface IITObject {
	}

	[Guid("206479C9-FE32-4F9B-A18A-475AC939B479")]
	[ComImport]
	[TypeIdentifier]
	public interface IITOperationStatus {
		bool InProgress {
			[DispId(1610743808)]
			get;
		}
	}

	[TypeIdentifier]
	[Guid("3D5E072F-2A77-4B17-9E73-E03B77CCCCA9")]
	[ComImport]
	public interface IITPlaylist : IITObject {
		string Name {
			[DispId(1610743809)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[DispId(1610743809)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The number that show playlists prints and delete playlist matches.
		/// </summary>
		int playlistID {
			[DispId(1610743813)]
			get;
		}

		[DispId(1610809344)]
		void Delete();

		IITTrackCollection Tracks {
			[DispId(1610809358)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	[TypeIdentifier]
	[Guid("FF194254-909D-4437-9C50-3AAC2AE6305C")]
	[ComImport]
	public interface IITPlaylistCollection : System.Collections.IEnumerable {
		int Count {
			[DispId(1610743808)]
			get;
		}

		/// <summary>
		/// Program indexes this collection from 1 through Count inclusive.
		/// </summary>
		IITPlaylist this[[In] int Index] {
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	[Guid("AEC1C4D3-AEF1-4255-B892-3E3D13ADFDF9")]
	[TypeIdentifier]
	[ComImport]
	public interface IITSource : IITObject {
		IITPlaylistCollection Playlists {
			[DispId(1610809347)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	[Guid("4CB0915D-1E54-4727-BAF3-CE6CC9A225A1")]
	[TypeIdentifier]
	[ComImport]
	public interface IITTrack : IITObject {
		string Name {
			[DispId(1610743809)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[DispId(1610743809)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// The ID that the listing commands print and that play and delete track match. It is also
		/// the key of Program's XML location map.
		/// </summary>
		int TrackDatabaseID {
			[DispId(1610743815)]
			get;
		}

		[DispId(1610809344)]
		void Delete();

		[DispId(1610809345)]
		void Play();

		ITTrackKind Kind {
			[DispId(1610809347)]
			get;
		}

		string Album {
			[DispId(1610809349)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[DispId(1610809349)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string Artist {
			[DispId(1610809351)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;

			[DispId(1610809351)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Program formats this value as minutes and two-digit seconds.
		/// </summary>
		int Duration {
			[DispId(1610809367)]
			get;
		}

		int Rating {
			[DispId(1610809385)]
			get;

			[DispId(1610809385)]
			[param: In]
			set;
		}

		int Year {
			[DispId(1610809398)]
			get;

			[DispId(1610809398)]
			[param: In]
			set;
		}
	}

	[TypeIdentifier]
	[Guid("755D76F1-6B85-4CE4-8F5F-F88D9743DCD8")]
	[ComImport]
	public interface IITTrackCollection : System.Collections.IEnumerable {
		int Count {
			[DispId(1610743808)]
			get;
		}

		/// <summary>
		/// Indexed from 1 through Count inclusive. Count shrinks when a track is deleted during a
		/// scan.
		/// </summary>
		IITTrack this[[In] int Index] {
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	[Guid("9DD6680B-3EDC-40DB-A771-E6FE4832E34A")]
	[TypeIdentifier]
	[ComImport]
	public interface IiTunes {
		[DispId(1610743808)]
		void BackTrack();

		[DispId(1610743810)]
		void NextTrack();

		[DispId(1610743811)]
		void Pause();

		[DispId(1610743814)]
		void PlayPause();

		[DispId(1610743818)]
		void Stop();

		IITSource LibrarySource {
			[DispId(1610743861)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		IITLibraryPlaylist LibraryPlaylist {
			[DispId(1610743862)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Null when no track is targeted.
		/// </summary>
		IITTrack CurrentTrack {
			[DispId(1610743863)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// The path of the XML file that LoadiTunesLibrary parses.
		/// </summary>
		string LibraryXMLPath {
			[DispId(1610743888)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	/// <summary>
	/// The coclass interface that Program creates by the player's class ID.
	/// </summary>
	[Guid("9DD6680B-3EDC-40DB-A771-E6FE4832E34A")]
	[TypeIdentifier]
	[ComImport]
	public interface iTunesApp : IiTunes {
	}

	/// <summary>
	/// The scope and name identify the embedded enum with the library's own. Program uses only
	/// ITTrackKindFile, to pick out tracks backed by files.
	/// </summary>
	[TypeIdentifier("9E93C96F-CF0D-43F6-8BA8-B807A3370712", "iTunesLib.ITTrackKind")]
	public enum ITTrackKind {
		ITTrackKindUnknown = 0,
		ITTrackKindFile = 1,
		ITTrackKindCD = 2,
		ITTrackKindURL = 3,
		ITTrackKindDevice = 4,
		ITTrackKindSharedLibrary = 5
	}
}
