// Stand-in for StandaloneFileBrowser: no dialog opens. A panel answers with the paths a test or the
// Player put in NextSelection (taken once), else with an empty selection.
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        /// <summary>The paths the next panel "chooses"; cleared once used.</summary>
        public static string[] NextSelection;

        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb)
        {
            string[] chosen = NextSelection ?? new string[0];
            NextSelection = null;
            if (!multiselect && chosen.Length > 1)
                chosen = new[] { chosen[0] };
            cb?.Invoke(chosen);
        }
    }
}
