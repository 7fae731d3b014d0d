/*
 * Keeps the classroom's registered students, each with a running point score, and caches team
 * splits keyed by team count. Registering and unregistering a student updates every cached split.
 * Sorting and reassigning work on the split for the selected team size, which is created on first
 * use by dealing students round-robin; shuffling works on whatever team list it is given.
 * Submitting sends the nonzero scores as JSON to the reward service for the current subscription,
 * raises studentRewardsSubmittedEvent, and then sets every score to zero. Awake creates the
 * registry and the cache, so it must run before any registering call.
 */
using TORLAVAN.Classroom.Model.Data;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using UMA.Common;
using UnityEngine;

public class TeacherRewardProxy : AbstractProxy
{
    public static TeacherRewardProxy instance => GetOrCreateProxy<TeacherRewardProxy>();

    public event Action studentRewardsSubmittedEvent = () => { };

    public struct RewardStruct
    {
        public string userId;
        public string value;

        public RewardStruct(string userId, string value)
        {
            this.userId = userId;
            this.value = value;
        }
    }

    /// <summary>
    /// Holds every student passed to RegisterStudentsNew; re-registering never clears it, so
    /// OnDestroy can unload each one's profile image.
    /// </summary>
    private List<StudentVO> allStudents = new List<StudentVO>();
    /// <summary>
    /// Maps a team count to a list holding exactly that many teams.
    /// </summary>
    private Dictionary<int, List<TeamVO>> studentTeamCache;

    private int selectedTeamSize = 1;
    public Vector2 CardSize { get; set; }

    public void Awake()
    {
        registeredStudents = new Dictionary<StudentVO, int>();
        studentTeamCache = new Dictionary<int, List<TeamVO>>();
    }

    private void OnDestroy() 
    {
        // Unloads images for every student ever registered through RegisterStudentsNew, including
        // students who were later unregistered.
        foreach (StudentVO sVO in allStudents)
        {
            sVO.UnloadProfileImage();
        }
        allStudents.Clear();
    }
    /// <summary>
    /// With the default SelectedTeamSize of 1, this is a single team holding every registered
    /// student.
    /// </summary>
    public List<TeamVO> CurrentTeamConfiguration
    {
        get
        {
            return GetOrCreateTeamConfiguration(SelectedTeamSize);
        }
    }

    public Dictionary<StudentVO, int> registeredStudents { get; private set; }


    public int SelectedTeamSize 
    { 
        get 
        {
            return selectedTeamSize; 
        } 
        private set
        {
            selectedTeamSize = value;
        }
    }

    /// <summary>
    /// Only ever set to true; nothing in this class resets it.
    /// </summary>
    public bool RollcallDone { get; private set; }

    public void SetRollcallDone()
    {
        this.RollcallDone = true;
    }

    public void SetActiveTeamSize(int size)
    {
        SelectedTeamSize = size;
    }

    public void RegisterStudentsNew(List<StudentVO> studentsToRegister)
    {
        // Clearing the cache makes the next team read rebuild its splits from the new roster, and
        // every score starts at 0. Dictionary.Add throws if the same key appears twice in the
        // list.
        registeredStudents.Clear();
        studentTeamCache.Clear();
        foreach (StudentVO student in studentsToRegister)
        {
            registeredStudents.Add(student, 0);
            allStudents.Add(student);
        }
    }

    /// <summary>
    /// Register new student
    /// </summary>
    public void RegisterStudent(StudentVO student) 
    {
        // Already-registered students are ignored; a new student gets score 0 and joins the
        // smallest team in each cached split.
        if (!registeredStudents.Keys.Contains(student))
        {
            registeredStudents.Add(student, 0);

            foreach(var teamCache in studentTeamCache)
            {
                List<TeamVO> teams = teamCache.Value;
                // The first team is the default choice; with more than one team, the loop picks
                // the first team with the fewest students. For example, sizes 3, 2, 2 pick the
                // second team.
                TeamVO minimum = teams[0];

                if(teamCache.Key > 1)
                {
                    int size = teams[0].Students.Count;
                    for(int ii = 0; ii < teamCache.Key; ii++)
                    {
                        TeamVO t = teams[ii];
                        if(t.Students.Count < size)
                        {
                            size = t.Students.Count;
                            minimum = t;
                        }
                    }
                }
                minimum.AddStudent(student);
            }
        }
    }

    /// <summary>
    /// Remove a student from the register
    /// </summary>
    public void UnregisterStudent(StudentVO student)
    {
        // Unknown students are ignored; a known student leaves the registry, and every team in
        // every cached split is asked to remove them.
        if(!registeredStudents.Keys.Contains(student))
        {
            return;
        }

        registeredStudents.Remove(student);

        foreach (var teamCache in studentTeamCache)
        {
            foreach (TeamVO t in teamCache.Value)
            {
                t.RemoveStudent(student);
            }
        }
    }

    /// <summary>
    /// Get whether or not a student is already registered
    /// </summary>
    public bool IsRegistered(StudentVO student)
    {
        // GetRegisteredStudents returns a fresh copy of the keys, so this is a linear search
        // rather than a dictionary lookup.
        return registeredStudents != null && GetRegisteredStudents().Contains(student);
    }

    /// <summary>
    /// Apply a reward to the student
    /// </summary>
    public int GiveReward(StudentVO student, bool positive)
    {
        int currentStudentPoints = 0;
        // Each reward moves the score by 5 in either direction, so a student given two positive
        // rewards and one negative reward ends at 5, and the new score is returned. An
        // unregistered student gets a warning and 0, and no score is stored.
        if (registeredStudents.TryGetValue(student, out currentStudentPoints))
        {
            if (positive)
            {
                registeredStudents[student] = currentStudentPoints + 5;
            }
            else
            {
                registeredStudents[student] = currentStudentPoints - 5;
            }
            return this.registeredStudents[student];
        }
        else
        {
            Debug.LogWarning("Can't reward an unregistered student!!");
            return 0;
        }
    }

    public int GetRewardForStudent(StudentVO student)
    {
        // An unregistered student reads as 0, with a warning.
        if (!registeredStudents.ContainsKey(student))
        {
            Debug.LogWarning("Student '" + student.fullName + "' is not registered! Returning 0");
            return 0;
        }
        return registeredStudents[student];
    }

    /// <summary>
    /// Push all temporarily stored rewards to server and reset local storage
    /// </summary>
    public void SubmitRewardsAndPunishments()
    {
        // Only nonzero scores are sent, each as a userId and value pair with the score written as
        // a string; scores of 10, 0 and -5 send two entries.
        bool hasPoints = false;
        List<RewardStruct> allRewards = new List<RewardStruct>();
        
        foreach (var kvp in registeredStudents)
        {
            StudentVO student = kvp.Key;
            int intReward = kvp.Value;

            if (intReward != 0)
            {
                hasPoints = true;
                allRewards.Add(new RewardStruct(student.id, intReward.ToString()));
            }
        }
        
        // When every score is 0, nothing is tracked, sent or raised; the scores are still reset
        // below.
        if(hasPoints && allRewards.Count > 0)
        {
            Analytics.AnalyticsTrackerProxy.instance.SendTeacherRewardTeamSize(this.SelectedTeamSize);

            // NOTE: Remove escapes from the serialized string
            var rewardString = Uri.UnescapeDataString(Newtonsoft.Json.JsonConvert.SerializeObject(allRewards, Newtonsoft.Json.Formatting.Indented));
            // The unescaped JSON text is parsed back into a JArray, which is passed as the reward
            // payload.
            var rewardData = Newtonsoft.Json.Linq.JArray.Parse(rewardString);

            SubscriptionVO sub = TORLAVAN.Model.SubscriptionProxy.instance.GetCurrentStudentSubscription();

            // The callback only logs the outcome; neither the event below nor the reset of the
            // scores depends on whether the call succeeded.
            AceProxy.instance.CreateUserRewardForClassPlay(sub.ExternalId, sub.IsHybrid, (success, response, data) => 
            {
                Debug.Log("Submit points Success: " + success.ToString());
                Debug.Log("response: " + response.ToString());
                Debug.Log("data: " + data?.ToString());
            }, rewardData);

            studentRewardsSubmittedEvent(); //dispatch the event
        }
        
        //Reset all points
        foreach (StudentVO student in new List<StudentVO>(registeredStudents.Keys))
        {
            this.registeredStudents[student] = 0;
        }
    }

    /// <summary>
    /// Sorts existing list. Not affecting shuffled teams
    /// </summary>
    public void SortTeams(bool onlySortNames = false)
    {
        // With onlySortNames, each team keeps its members and is reordered by name. Otherwise
        // every team is emptied and the students are dealt round-robin in name order, so students
        // A to E over 2 teams give A, C, E and B, D.
        if (onlySortNames)
        {
            //Sorts existing lists. Not affecting random teams
            foreach (TeamVO teamVO in CurrentTeamConfiguration)
            {
                teamVO.OrderByName();
            }
        }
        else
        {
            //Clear all teams to start sorting
            foreach (TeamVO teamVO in CurrentTeamConfiguration)
            {
                teamVO.Clear();
            }

            //List all students and sort by name
            var allStudentsSorted = GetRegisteredStudents().OrderBy(e => e.fullName).ToList();

            //Divide students over teams
            for (int i = 0; i < allStudentsSorted.Count; i++)
            {
                CurrentTeamConfiguration[i % CurrentTeamConfiguration.Count].AddStudent(allStudentsSorted[i]);
            }
        }
    }

    public void ReassignStudent(StudentVO student, TeamVO newTeam) 
    {
        //student already in team, early out
        if (newTeam.Students.Contains(student))
        {
            return;
        }

        foreach(var team in CurrentTeamConfiguration) 
        {
            if(team.Students.Contains(student))
            {
                team.RemoveStudent(student);
                break;
            }
        }
        newTeam.AddStudent(student);
    }

    /// <summary>
    /// Shuffle students over the given teams
    /// </summary>
    public void ShuffleTeams(List<TeamVO> teamsToShuffle)
    {
        // Students are drawn at random without replacement and dealt round-robin, so team sizes
        // differ by at most one; for example, 7 students over 3 teams give 3, 2, 2.
        List<StudentVO> students = new List<StudentVO>(GetRegisteredStudents());

        for(int i = 0; i < teamsToShuffle.Count; i++)
        {
            teamsToShuffle[i].Clear();
        }

        int j = 0;
        while(students.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, students.Count); 
            StudentVO student = students[index];
            teamsToShuffle[j % teamsToShuffle.Count].AddStudent(student);
            j++;

            students.RemoveAt(index);
        }
    }

    /// <summary>
    /// Generate random player (exclude team players)
    /// </summary>
    public StudentVO RandomPlayer(IEnumerable<StudentVO> excludeStudents)
    {
        // Candidates are the registered students not in excludeStudents; the method returns null
        // when none remain.
        var studentsCopy = new List<StudentVO>();
        foreach (var student in GetRegisteredStudents())
        {
            if (!excludeStudents.Contains(student))
            {
                studentsCopy.Add(student);
            }
        }

        if(studentsCopy.Count == 0)
        {
            return null;
        }

        return studentsCopy.GetRandom();
    }

    public List<TeamVO> GetOrCreateTeamConfiguration(int howManyTeams)
    {
        // A split is built once per team count and reused until RegisterStudentsNew clears the
        // cache.
        if (!studentTeamCache.ContainsKey(howManyTeams))
        {
            studentTeamCache[howManyTeams] = CreateTeamConfiguration(howManyTeams);
        }

        return studentTeamCache[howManyTeams];
    }

    private List<TeamVO> CreateTeamConfiguration(int howManyTeams)
    {
        // Students are dealt in the dictionary's key order, so with 5 students and 2 teams the
        // teams get students 1, 3, 5 and 2, 4.
        List<TeamVO> teams = new List<TeamVO>(howManyTeams);

        for (int i = 0; i < howManyTeams; i++)
        {
            teams.Add(new TeamVO("Team_" + i));
        }

        var students = new List<StudentVO>(registeredStudents.Keys);

        int j = 0;
        foreach (StudentVO student in students)
        {
            teams[j].AddStudent(student);
            j++;
            j %= howManyTeams;
        }

        return teams;
    }

    private IEnumerable<StudentVO> GetRegisteredStudents()
    {
        // Returns a snapshot list, so callers can change the registry while iterating over the
        // result.
        return this.registeredStudents.Keys.ToList();
    }
}
