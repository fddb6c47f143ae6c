/*
 * A list of selected group Guids that starts empty, together with the tree type they were chosen
 * from.
 */
using System;
using System.Collections.Generic;

namespace BraneTec.Common.Models
{
    public class SelectedTeams
    {
        public List<Guid> Groups { get; set; } = new List<Guid>();
        
        public TreeType TreeType { get; set; }
    }
}
