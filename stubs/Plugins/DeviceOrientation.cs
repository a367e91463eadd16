// Stand-in for the Plugin.DeviceOrientation package (not served here): keeps the orientation lock.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
	public enum DeviceOrientations { Undefined, Portrait }
}

namespace Plugin.DeviceOrientation
{
	public static class CrossDeviceOrientation
	{
		public static OrientationLock Current { get; set; } = new OrientationLock();
	}

	public class OrientationLock
	{
		public DeviceOrientations LockedOrientation { get; private set; }

		public void LockOrientation(DeviceOrientations orientation) { LockedOrientation = orientation; }
	}
}
