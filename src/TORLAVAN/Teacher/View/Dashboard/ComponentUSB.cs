/*
 * A row in a USB drive list: Setup shows a drive's caption, free space and path, colours the row
 * and sets its selection tick. A click raises OnComponentSelected with this row, while Select
 * changes the tick and Selected without raising it.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TORLAVAN.Model;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentUSB : MonoBehaviour
    {
        [SerializeField]
        private Text _textLessonNumber;

        [SerializeField]
        private Image background;

        [SerializeField]
        private GameObject tick;

        [SerializeField]
        private Button selectUSBButton;

        public USBScanHelper.DriveInfo Drive;
        public bool Selected { get; private set; }

        public void Setup(Color color, USBScanHelper.DriveInfo driveInfo, bool setActive)
        {
            Drive = driveInfo;
            _textLessonNumber.text = driveInfo.Caption + $" (available: {GetGigabytesAvailable(driveInfo.Path)}gb)\n" + EnsureSlashEnd(driveInfo.Path);
            background.color = color;
            tick.SetActive(setActive);
            Selected = setActive;
            
            // Clearing first keeps a single click listener even when the row is set up again.
            selectUSBButton.onClick.RemoveAllListeners();
            selectUSBButton.onClick.AddListener(() => { OnComponentSelected(this); });
        }

        public void Select(bool to)
        {
            Selected = to;
            tick.SetActive(to);
        }

        public event Action<ComponentUSB> OnComponentSelected = (a) => { };

        private string EnsureSlashEnd(string path)
        {
            // Example: "/Volumes/KEY" becomes "/Volumes/KEY/"; only a forward slash counts as an
            // ending.
            if (!path.EndsWith("/")) { return path + "/"; }
            
            return path;
        }

        private string GetGigabytesAvailable(string driveName)
        {
            // This path and each drive name go through the same normalisation and
            // backslash-to-slash swap, so they compare in one form.
            string driveFolder = FileSystemProxy.instance.ValidateEndOfDirectorySeperator(driveName).Replace('\\','/');

            System.IO.DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();

            foreach (var d in allDrives)
            {
                string temp_driveFolder = FileSystemProxy.instance.ValidateEndOfDirectorySeperator(d.Name).Replace('\\', '/');

                if (d.IsReady == true && temp_driveFolder == driveFolder)
                {
                    // The cast truncates, so 15.9 GB free shows as 15; a drive that is not ready
                    // or not listed yields "?".
                    return ((long)(d.TotalFreeSpace / 1024.0 / 1024.0 / 1024.0)).ToString();
                }
            }

            return "?";
        }
    }
}
