/*
 * Named group of students kept in a list. Adding skips any student already in the list, and
 * removing ignores one that is absent.
 */
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Model.Data.Users;

namespace TORLAVAN.Classroom.Model.Data
{
    public class TeamVO
    {
        public List<StudentVO> Students { get; private set; }
        public string Name { get; private set; }

        public TeamVO(string name = "")
        {
            this.Students = new List<StudentVO>();
            this.Name = name;
        }

        public void Clear()
        {
            Students.Clear();
        }

        public void OrderByName()
        {
            // Builds a new sorted list rather than sorting in place, so a Students reference taken
            // earlier keeps the old order.
            this.Students = Students.OrderBy(e => e.lastName).ToList();
        }

        public void AddStudent(StudentVO student)
        {
            if (!Students.Contains(student))
                Students.Add(student);
        }

        public void RemoveStudent(StudentVO student)
        {
            if (Students.Contains(student))
                Students.Remove(student);
        }
    }
}
