/// <summary>
/// Plain holder for device facts, each stored as a string.
/// </summary>
public class DeviceDetails {
	public string deviceModel;
	public string systemMemorySize;
	public string graphicsMemorySize;
	public string operatingSystem;
	public string diskSpaceAvailable;
}
