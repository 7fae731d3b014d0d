/*
 * Stores the TeamVO passed to Setup and exposes it read-only through the Team property.
 */
using TORLAVAN.Classroom.Model.Data;
using UnityEngine;

namespace TORLAVAN.Classroom.View.Components
{
    public class TeamHeaderCard : MonoBehaviour
    {
        public TeamVO Team { get; private set; }

        public void Setup(TeamVO team)
        {
            Team = team;
        }
    }
}
