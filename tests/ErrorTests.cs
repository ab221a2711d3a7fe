/*
 * Checks how ECBFSError maps codes to ErrorCode and Message, and which CallbackFileSystem settings
 * and calls are refused before any storage exists.
 */
using System;
using System.ComponentModel;
using CallbackFS;
using Xunit;

public class ErrorTests
{
	[Fact]
	public void ErrorCodesAndMessages()
	{
		Assert.Equal("Not valid license key", new ECBFSError(7055u).Message);
		ECBFSError Win32 = new ECBFSError(5u);
		Assert.Equal(5, Win32.ErrorCode);
		Assert.Equal(new Win32Exception(5).Message, Win32.Message);
		// Code 0 is expected to give ErrorCode -1, while NativeErrorCode keeps 0.
		ECBFSError Zero = new ECBFSError(0u);
		Assert.Equal(-1, Zero.ErrorCode);
		Assert.Equal(0, Zero.NativeErrorCode);
		Assert.Equal(1359, new ECBFSError("Storage is Active").ErrorCode);
	}

	[Fact]
	public void SettingsRefusedAndCallsWithoutStorage()
	{
		CallbackFileSystem Fs = new CallbackFileSystem();
		// 256, 4608 and 1000 are refused while 4096 is accepted, with no storage created yet.
		Assert.Throws<ArgumentException>(() => Fs.SectorSize = 256);
		Assert.Throws<ArgumentException>(() => Fs.SectorSize = 4608);
		Assert.Throws<ArgumentException>(() => Fs.SectorSize = 1000);
		Fs.SectorSize = 4096;
		Assert.Equal(4096u, Fs.SectorSize);

		Assert.Equal("Storage is Not Active", Assert.Throws<ECBFSError>(() => Fs.AddMountingPoint("W:")).Message);
		Assert.Throws<ECBFSError>(() => Fs.MountingPointCount);
		Assert.Throws<ECBFSError>(() => Fs.MountMedia(0));
		Assert.False(Fs.Active);
		// Unmounting with no storage fails with code 6, which GetLastWin32Error also reports
		// afterwards.
		Assert.Equal(6, Assert.Throws<ECBFSError>(() => Fs.UnmountMedia()).ErrorCode);
		Assert.Equal(6u, CallbackFileSystem.GetLastWin32Error());
	}

	[Fact]
	public void ProcessNameWithIdIsRefused()
	{
		CallbackFileSystem Fs = new CallbackFileSystem();
		// A process name together with a non-zero id is refused with 87.
		Assert.Equal(87, Assert.Throws<ECBFSError>(() => Fs.AddGrantedProcess("app.exe", 5, false, CbFsDesiredAccess.daRead)).ErrorCode);
		Assert.Equal(87, Assert.Throws<ECBFSError>(() => Fs.DeleteDeniedProcess("app.exe", 5)).ErrorCode);
	}

	[Fact]
	public void ShutdownSystemIsHandedToTheDriver()
	{
		Assert.True(CallbackFileSystem.ShutdownSystem(-1, true, false));
		// -1 reaches the driver as UInt32.MaxValue, and the two flags arrive as 1 and 0.
		Assert.Equal((UInt32.MaxValue, 1, 0), Module1.mShutdownRequest);
	}
}
