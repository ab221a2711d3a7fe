using System;
using System.Linq;
using CallbackFS;
using Xunit;

// The tests read the driver stand-in's state, which every test changes: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StorageTests
{
	/// <summary>
	/// Single throws unless exactly one record has this component registered.
	/// </summary>
	static Module1.Storage Driver(CallbackFileSystem Fs)
	{
		return Module1.mStorages.Values.Single(s => s.Callbacks == Fs);
	}

	[Fact]
	public void Lifecycle()
	{
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.CreateStorage();
		Assert.True(Fs.StoragePresent);
		Assert.False(Fs.Active);
		// While a storage exists the sector size cannot change, and creating or mounting twice
		// throws; after DeleteStorage the size can be set again.
		Assert.Throws<ECBFSError>(() => Fs.SectorSize = 1024);
		Assert.Throws<ECBFSError>(() => Fs.CreateStorage());
		Fs.MountMedia(0);
		Assert.True(Fs.Active);
		Assert.Throws<ECBFSError>(() => Fs.MountMedia(0));
		Fs.UnmountMedia();
		Assert.False(Fs.Active);
		Assert.True(Fs.StoragePresent);
		Fs.DeleteStorage();
		Assert.False(Fs.StoragePresent);
		Fs.SectorSize = 1024;
		Assert.Equal(1024u, Fs.SectorSize);
	}

	[Fact]
	public void MountingPoints()
	{
		CallbackFileSystem Fs = new CallbackFileSystem(), Other = new CallbackFileSystem();
		Fs.CreateStorage();
		Fs.MountMedia(0);
		Fs.AddMountingPoint("M1:");
		Fs.AddMountingPoint("M2:");
		Assert.Equal(2, Fs.MountingPointCount);
		String Name;
		UInt32 Flags;
		LUID Id;
		Fs.GetMountingPoint(1, out Name, out Flags, out Id);
		Assert.Equal("M2:", Name);
		Assert.Equal(CallbackFileSystem.CBFS_SYMLINK_SIMPLE, Flags);
		// With two points, index 2 is out of range and fails with 87.
		Assert.Equal(87, Assert.Throws<ECBFSError>(() => Fs.DeleteMountingPoint(2)).ErrorCode);
		// Deleting index 0 shifts M2: down to index 0.
		Fs.DeleteMountingPoint(0);
		Assert.Equal(1, Fs.MountingPointCount);
		Fs.GetMountingPoint(0, out Name, out Flags, out Id);
		Assert.Equal("M2:", Name);

		Other.CreateStorage();
		// M2: is refused with 183 because another storage already holds it, even though Other has
		// no media mounted.
		Assert.Equal(183, Assert.Throws<ECBFSError>(() => Other.AddMountingPoint("M2:")).ErrorCode);
		Other.DeleteStorage();
		Fs.DeleteStorage(true);
	}

	[Fact]
	public void FlagsSetBeforeMountReachTheDriver()
	{
		CallbackFileSystem Fs = new CallbackFileSystem();
		// Flags set before the storage exists are found in the driver after mounting, and a later
		// change reaches it at once.
		Assert.True(Fs.DisableMetaDataCache(true));
		Assert.True(Fs.DisableFileCache(true));
		Fs.ProcessRestrictionsEnabled = true;
		Fs.CreateStorage();
		Fs.MountMedia(0);
		Module1.Storage Storage = Driver(Fs);
		Assert.True(Storage.MetaDataCacheDisabled && Storage.FileCacheDisabled && Storage.ProcessRestriction);
		Assert.True(Fs.DisableFileCache(false));
		Assert.False(Storage.FileCacheDisabled);
		Fs.Dispose();
	}

	[Fact]
	public void GrantedProcessesByIdAndByName()
	{
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.CreateStorage();
		Fs.MountMedia(0);
		// An empty name keys the entry by the id 1234 as a UInt32, with IncludeChildren 1. A name
		// with id 0 keys it by the string, and daRead | daWrite is stored as 3.
		Fs.AddGrantedProcess("", 1234, true, CbFsDesiredAccess.daRead);
		Fs.AddGrantedProcess("app.exe", 0, false, CbFsDesiredAccess.daRead | CbFsDesiredAccess.daWrite);
		Module1.Storage Storage = Driver(Fs);
		Assert.Equal((1, 1u), Storage.Granted[1234u]);
		Assert.Equal((0, 3u), Storage.Granted["app.exe"]);
		Assert.Empty(Storage.Denied);
		Fs.DeleteGrantedProcess("", 1234);
		Fs.DeleteGrantedProcess("app.exe", 0);
		Assert.Empty(Storage.Granted);
		Assert.Throws<ECBFSError>(() => Fs.DeleteGrantedProcess("other.exe", 0));
		Fs.Dispose();
	}

	[Fact]
	public void DeleteStorageWithMountingPoints()
	{
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.CreateStorage();
		Fs.MountMedia(0);
		Fs.AddMountingPoint("D1:");
		// Without true the delete fails with 5 while a mounting point exists, and the media stays
		// mounted.
		Assert.Equal(5, Assert.Throws<ECBFSError>(() => Fs.DeleteStorage()).ErrorCode);
		Assert.True(Fs.Active);
		Assert.Equal(1, Fs.MountingPointCount);
		Fs.DeleteStorage(true);
		Assert.False(Fs.StoragePresent);
		Assert.Null(Module1.FindMountingPoint("D1:"));
	}

	[Fact]
	public void DisposeDeletesAMountedStorage()
	{
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.CreateStorage();
		Fs.MountMedia(0);
		Fs.AddMountingPoint("P1:");
		Module1.Storage Storage = Driver(Fs);
		// Dispose deletes a mounted storage together with its mounting point.
		Fs.Dispose();
		Assert.False(Fs.StoragePresent);
		Assert.DoesNotContain(Storage, Module1.mStorages.Values);
		Assert.Null(Module1.FindMountingPoint("P1:"));
	}
}
