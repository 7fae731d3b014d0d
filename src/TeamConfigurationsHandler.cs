/*
 * Lets the teacher pick a team count with a set of toggles and shows the card containers for that
 * count. Each toggle maps to a count in howManyTeamsToggles, and each count maps to its containers
 * in teamContainerLists. OnEnable attaches one listener per toggle and applies any toggle that is
 * already on. When a toggle turns on with a new count, the handler records it and passes it to
 * TeacherRewardProxy. It then hides every container in allTeamContainers, shows the matching ones,
 * stores them as ActiveTeamContainers and raises onTeamsToggled. OnDisable removes the same
 * listener instances by index.
 */
using TORLAVAN.Classroom.View.Components;
using System.Collections.Generic;
using System;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

public class TeamConfigurationsHandler : MonoBehaviour
{
    /// <summary>
    /// Inspector pairing of one toggle with the team count it selects.
    /// </summary>
    [Serializable]
    public struct Toggle2TeamsNumber
    {
        [SerializeField]
        private Toggle toggle;
        public Toggle Toggle
        {
            get
            {
                return this.toggle;
            }
        }

        [SerializeField]
        private int howManyTeams;
        public int HowManyTeams
        {
            get
            {
                return this.howManyTeams;
            }
        }
    }

    /// <summary>
    /// Inspector pairing of a team count with the containers shown for it.
    /// </summary>
    [Serializable]
    public class Teams2Containers
    {
        [SerializeField]
        private int howManyTeams;
        public int HowManyTeams
        {
            get
            {
                return this.howManyTeams;
            }
        }

        [SerializeField]
        private List<TeamPlayerCardContainer> teamContainers = new List<TeamPlayerCardContainer>();
        public List<TeamPlayerCardContainer> TeamContainers
        {
            get
            {
                return this.teamContainers;
            }
        }
    }

    [SerializeField]
    private List<Toggle2TeamsNumber> howManyTeamsToggles = new List<Toggle2TeamsNumber>();

    [SerializeField]
    private List<TeamPlayerCardContainer> allTeamContainers = new List<TeamPlayerCardContainer>();

    [SerializeField]
    private List<Teams2Containers> teamContainerLists = new List<Teams2Containers>();

    /// <summary>
    /// The exact delegates are kept so OnDisable can remove them; a freshly built lambda would not
    /// match.
    /// </summary>
    private readonly List<UnityAction<bool>> toggleListeners = new List<UnityAction<bool>>();

    /// <summary>
    /// Starts with an empty handler, so raising it needs no subscribers.
    /// </summary>
    public event Action<TeamPlayerCardContainer[]> onTeamsToggled = delegate { };

    /// <summary>
    /// Starts at 0, so the first toggle that turns on with any other count is applied.
    /// </summary>
    private int howManyTeams;
    private int HowManyTeams
    {
        get
        {
            return this.howManyTeams;
        }
        set
        {
            this.howManyTeams = value;
        }
    }

    public TeamPlayerCardContainer[] ActiveTeamContainers
    {
        get;
        private set;
    }

    private void OnEnable()
    {
        for (int x = 0; x < this.howManyTeamsToggles.Count; x++)
        {
            // Declared inside the loop, so each lambda captures its own copy and reports its own
            // count.
            Toggle2TeamsNumber t2go = this.howManyTeamsToggles[x];
            UnityAction<bool> listener = (isOn) => { this.OnNumberOfTeamsToggled(t2go.HowManyTeams, isOn); };
            this.toggleListeners.Add(listener);
            t2go.Toggle.onValueChanged.AddListener(listener);
            // Applies the toggle's current state at once. Toggles that are off return early.
            this.OnNumberOfTeamsToggled(t2go.HowManyTeams, t2go.Toggle.isOn);
        }
    }

    private void OnDisable()
    {
        // Bounded by both lists so the indices stay paired even if the sizes differ.
        for (int x = 0; x < this.howManyTeamsToggles.Count && x < this.toggleListeners.Count; x++)
        {
            Toggle2TeamsNumber t2go = this.howManyTeamsToggles[x];
            t2go.Toggle.onValueChanged.RemoveListener(this.toggleListeners[x]);
        }
        // Cleared so the next OnEnable rebuilds the list with indices that match the toggles
        // again.
        this.toggleListeners.Clear();
    }

    /// <summary>
    /// howManyTeams must match a configured toggle. Turning the others off reports isOn false,
    /// which the handler ignores.
    /// </summary>
    public void SelectTeams(int howManyTeams)
    {
        foreach (Toggle2TeamsNumber t2go in this.howManyTeamsToggles)
        {
            t2go.Toggle.isOn = false;
        }
        Toggle2TeamsNumber t2goToTurnOn = this.howManyTeamsToggles.Find((t) =>
        {
            return t.HowManyTeams == howManyTeams;
        });
        t2goToTurnOn.Toggle.isOn = true;
        // This direct call applies the count even when no listeners are attached, e.g. while
        // disabled. If a listener already applied it, the call returns early.
        this.OnNumberOfTeamsToggled(howManyTeams, true);
    }

    private void OnNumberOfTeamsToggled(int howManyTeams, bool isOn)
    {
        // Ignores toggles turning off and repeats of the current count, so the event is raised
        // only on a real change.
        if (isOn == false || this.HowManyTeams == howManyTeams)
        {
            return;
        }
        this.HowManyTeams = howManyTeams;
        TeacherRewardProxy.instance.SetActiveTeamSize(this.HowManyTeams);
        this.SetupTeamsDisplay(howManyTeams);
        this.onTeamsToggled(ActiveTeamContainers);
    }

    private void SetupTeamsDisplay(int howManyTeams)
    {
        // Hiding everything first means a container shared by two counts stays visible only if the
        // new set includes it.
        foreach (TeamPlayerCardContainer t in this.allTeamContainers)
        {
            t.gameObject.SetActive(false);
        }
        // Returns null when no entry has this count, so every selectable count needs a
        // Teams2Containers entry.
        List<TeamPlayerCardContainer> activeContainers = GetTeamContainers(howManyTeams);
        foreach (TeamPlayerCardContainer t in activeContainers)
        {
            t.gameObject.SetActive(true);
        }
        // Copied to an array so callers cannot change the inspector list through
        // ActiveTeamContainers.
        this.ActiveTeamContainers = activeContainers.ToArray();
    }

    private List<TeamPlayerCardContainer> GetTeamContainers(int count)
    {
        for (int x = 0; x < this.teamContainerLists.Count; x++)
        {
            Teams2Containers t2c = this.teamContainerLists[x];
            if (t2c.HowManyTeams == count)
            {
                return t2c.TeamContainers;
            }
        }
        return null;
    }
}
