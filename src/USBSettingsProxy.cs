/*
 * Holds the choices for building a USB installation (target drive, subscriptions, file list,
 * platforms, zipping and install count), reached through the static instance property.
 */
using System.Collections.Generic;

using TORLAVAN;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;

public class USBSettingsProxy : AbstractLoadableProxy
{
    public static USBSettingsProxy instance
    {
        get { return GetOrCreateProxy<USBSettingsProxy>(); }
    }


    /// <summary>
    /// Flags, so several platforms can be combined; the values are the bits 1, 2 and 4.
    /// </summary>
    [System.Flags]
    public enum USBSelectionPlatform
    {
        Linux32=(1<<0),
        Linux64=(1<<1),
        Windows=(1<<2)
    };

	public USBScanHelper.DriveInfo SelectedDrive;
	public List<SubscriptionVO> SelectedSubscriptions;
	public List<string> FileList;
	public USBSelectionPlatform SelectedPlatforms;
    public bool ZipContent;
    public int NumberOfInstalls;

    public PlatformType[] GetSelectedPlatforms()
    {
        List<PlatformType> list = new List<PlatformType>();

        // Reads the flags from instance rather than this object and adds each mapped platform type
        // once; every current member name contains Linux or Windows, so the result is empty or
        // just Desktop, e.g. Linux64 | Windows gives [Desktop].
        foreach (USBSelectionPlatform value in System.Enum.GetValues(typeof(USBSelectionPlatform)) as USBSelectionPlatform[])
        {
            if (instance.SelectedPlatforms.HasFlag(value))
            {
                if (value.ToString().Contains("Linux") || value.ToString().Contains("Windows"))
                {
                    if (!list.Contains(PlatformType.Desktop))
                        list.Add(PlatformType.Desktop);
                }
                else if (!list.Contains(PlatformType.Mobile))
                    list.Add(PlatformType.Mobile);
            }
        }
        return list.ToArray();
    }
}
