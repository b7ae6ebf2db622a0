/*
 * Holds per-input routing state: an id, a routing number, a Force flag, and a list of backup
 * priorities that each new Input fills at construction.
 */
using System.Collections.Generic;

namespace Module.Garsalin
{
    class Input
    {
        public Input(int id)
        {
            Id = id;

            BackupPriorities = new List<BackupPriority>();

            // The inclusive bound adds four entries, with ids 0 to 3, so the list is never empty
            // after construction.
            for (int i = 0; i <= 3; i++)
            {
                BackupPriorities.Add(new BackupPriority(i));
            }
        }
        public int Id { get; set; }
        public int Routing { get; set; }
        public bool Force { get; set; }
        /// <summary>
        /// Auto is not stored; it is always the inverse of Force.
        /// </summary>
        public bool Auto { get { return !Force; } }
        public List<BackupPriority> BackupPriorities { get; set; }
    }

    class BackupPriority
    {
        public int Position;
        public BackupPriority(int id)
        {
            Id = id;
        }
        public int Id { get; set; }
    }

}
