/*
 * Completion dialog after creating a USB drive. It builds a three-line summary once in Awake, from
 * the selected platforms, the copy duration and the file count, and the Done button closes it.
 */
using System;
using TORLAVAN.Model;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard {
    public class OverlayUSBCompleted : AbstractTORLAVANView {
	    [SerializeField]
	    protected Button doneButton;
	    [SerializeField]
	    protected Text completedText;

	    protected void Awake() {
		    doneButton.onClick.AddListener(OnButtonDoneClicked);
		    
		    UpdateCompletedText();
	    }

		private void OnButtonDoneClicked() {
		    CloseOverlay(this);
	    }



	    /// <summary>
	    /// Reads the proxies once, so the summary shows their values at Awake time.
	    /// </summary>
	    private void UpdateCompletedText() {
		    string resultText = "";
		    resultText += AddResultLine("USB created successfully for '" + 
		                                USBSettingsProxy.instance.SelectedPlatforms.ToString() + 
		                                "'.");
		    resultText += AddResultLine("Duration: " + PrettyDateTimeToString(USBProxy.instance.EndTime - USBProxy.instance.StartTime) + ".");
		    resultText += AddResultLine("Files copied: " + USBProxy.instance.FilesCopied.ToString() + ".");

		    completedText.text = resultText;
		}

	    private string AddResultLine(string addText) {
		    return addText + Environment.NewLine;
	    }

	    /// <summary>
	    /// Lists only non-zero parts, each followed by a space: 1 h 0 m 5 s gives "1 Hours 5
	    /// Seconds ". Anything under one second gives an empty string.
	    /// </summary>
	    private string PrettyDateTimeToString(TimeSpan time) {
		    string prettyDuration = "";
		    if (time.Days > 0) {
			    prettyDuration += AddSpaceIfNotEmpty(time.Days + " Days");
		    }
		    if (time.Hours > 0) {
			    prettyDuration += AddSpaceIfNotEmpty(time.Hours + " Hours");
		    }
		    if (time.Minutes > 0) {
			    prettyDuration += AddSpaceIfNotEmpty(time.Minutes + " Minutes");
		    }
		    if (time.Seconds > 0) {
			    prettyDuration += AddSpaceIfNotEmpty(time.Seconds + " Seconds");
		    }
		    return prettyDuration;
	    }

	    /// <summary>
	    /// Every caller passes a non-empty string, so a space is always added here.
	    /// </summary>
	    private string AddSpaceIfNotEmpty(string addString) {
		    if (addString != "") {
			    addString += " ";
		    }
		    return addString;
	    }
    }
}
