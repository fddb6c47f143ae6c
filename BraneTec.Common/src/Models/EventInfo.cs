/*
 * Maps a stored event to the SQLite table "EventInfo", with EventId as the non-null primary key
 * and one column per property. It has the same fields as EventInfoItem, without the view state.
 */
using System;
using BraneTec.Common.core.events;
using SQLite;

namespace BraneTec.Common.Models
{
    [Table("EventInfo")]
    public class EventInfo
    {
        [NotNull]
        [PrimaryKey]
        [Column("EventId")]
        public Guid EventId { get; set; }


        [Column("Context")]
        public string Context { get; set; }
        
        [Column("Title")]
        public string Title { get; set; }

        [Column("Description")]
        public string Description { get; set; }

        [Column("StartDate")]
        public DateTime StartDate { get; set; }

        [Column("EndDate")]
        public DateTime EndDate { get; set; }

        [Column("InsertDate")]
        public DateTime InsertDate { get; set; }

        [Column("Status")]
        public bool Status { get; set; }

        /// <summary>
        /// A new instance defaults to ShiftModified, so a row saved without setting EventType
        /// stores that value.
        /// </summary>
        [Column("EventType")]
        public AgentPushEventType EventType { get; set; } = AgentPushEventType.ShiftModified;
    }
}
