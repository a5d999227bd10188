using System;

namespace Zenlelio.Micro.Win32.Storage
{
	/// <summary>
	/// Some of these flags may only be used for creating, whereas some may only be used as values for the storage mode parameter in opening a storage.
	/// Using a flag in a context it's not designed for has unpredictable results and may result in failure.
	/// For example, it is not valid to use the Convert or Transacted flags in creating a storage, whereas the DelayCreate flag may only be used for creating a storage.
	/// For more information about which flags apply to creating and which apply to opening, see the appropriate flag description.
	/// </summary>
	[Flags]
	public enum ComStorageModes
	{
		/// <summary>Indicates that storage is to be accessed as read.</summary>
		/// <remarks>Because there are many definitions around with this flag being 0, this should be preferred to AccessRead.</remarks>
		AccessRead = 0,

		/// <summary>Indicates that storage is to be accessed as read and write.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		AccessReadWrite = 2,
		/// <summary>Indicates that storage is to be accessed as write.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		AccessWrite = 1,
		/// <summary>Indicates that files belonging to the compound file are to be converted to compound files when opened by Compobj.dll version 2.0.
		/// The CwcStorage storage object updates the class identifier (CLSID) in the storage to reflect the class of the compound file represented by the storage</summary>
		/// <remarks>Only used in the context of opening an existing CwcStorage. Brought to you by PINVOKE on 2007-05-11</remarks>
		Convert = 0x20000,
		/// <summary>Indicates that, if a storage or stream that already has this name exists, STGM_CREATE_NEW fails the request to create the new storage or stream.</summary>
		/// <remarks>Only used in the context of creating a new CwcStorage. Brought to you by PINVOKE on 2007-05-11</remarks>
		Create = 0x1000,
		/// <summary>Indicates that the underlying file is to be automatically destroyed when the storage object is released.
		/// This feature is most useful for creating temporary files.</summary>
		/// <remarks>Only used in the context of creating a new CwcStorage. Brought to you by PINVOKE on 2007-05-11</remarks>
		DeleteOnRelease = 0x4000000,
		/// <summary>Indicates that multiple users can read from this storage, but only one user can write changes.
		/// This is analogous to the network file system convention of being able to share a directory with other users only for reading.
		/// STGM_DIRECT_SWMR is also known as single-writer/multiple-readers, or SWMR.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		Direct_SWMR = 0x400000,
		/// <summary>Indicates that an existing storage or stream may not be overridden.
		/// If a storage or stream already exists with the same name (case-insensitive), STGM_FAILIFTHERE causes the creation request to fail with STG_E_FILEALREADYEXISTS.</summary>
		/// <remarks>Only used in the context of creating a new CwcStorage. Brought to you by PINVOKE on 2007-05-11</remarks>
		FailIfThere = 0,
		/// <summary>Indicates that subsequent changes made to a storage object should be reflected in the parent without using the IStorage::Commit method.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		/// <revisionHistory>Brought to you by PINVOKE on 2008102920</revisionHistory>
		ModeDirect = 0x00000000,
		/// <summary>Create a simple compound file. This value must be used along with STGM_CREATE and STGM_SHARE_EXCLUSIVE.
		/// Transacting, direct mode, and file-backed storage are not available in the simple implementation.</summary>
		ModeSimple = 0x08000000,
		/// <summary>Indicates that changes made to a storage object become visible to other users only upon a successful commit operation in the storage.
		/// This is analogous to the network file system convention of being able to explicitly send and receive changes to a file.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		ModeTransacted = 0x00010000,
		/// <summary>Indicates that, that the underlying temporary file that would ordinarily back a storage implemented in the create mode is not created until the first commit operation is completed.</summary>
		/// <remarks>Only used in the context of creating a new CwcStorage. Brought to you by PINVOKE on 2007-05-11</remarks>
		NoScratch = 0x100000,
		/// <summary>NoSnapShot When a structured storage object is opened under transacted mode, a snapshot of that instance is created.
		/// Use the STGM_NOSNAPSHOT flag to prevent a snapshot of another instance from being created.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		NoSnapShot = 0x200000,
		/// <summary>Indicates temporary, very high priority access which takes precedence over access without STGM_PRIORITY.
		/// This should be used locally for peeking at an open compound file.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		Priority = 0x40000,
		/// <summary>Indicates that access can be granted for reading, writing, or deleting, but not to anyone else.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		ShareDenyNone = 0x40,
		/// <summary>Indicates that reading the data in the stream by other processes is not permitted, but that access is granted for write and delete operations.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		ShareDenyRead = 0x30,
		/// <summary>Indicates that writing to the data in the stream by other processes is not permitted, but that access is granted for read and delete operations.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		ShareDenyWrite = 0x20,
		/// <summary>Indicates that opening the stream access object for reading or writing is not permitted by other processes, but that access is granted for delete operations.</summary>
		/// <remarks>Brought to you by PINVOKE on 2007-05-11</remarks>
		ShareExclusive = 0x10
	}
}
