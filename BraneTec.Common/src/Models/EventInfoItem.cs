/*
 * Bindable view model for one event in a list. It derives the title's bold style and color from
 * the Status flag. It raises change notifications through SetProperty from BaseViewModel for
 * Status, FontAttributes and TitleColor. The remaining properties are plain auto-properties that
 * raise no notifications.
 */
using System;
using BraneTec.Common.core.events;
using BraneTec.Common.ViewModels;
using Xamarin.Forms;

namespace BraneTec.Common.Models
{
    public partial class EventInfoItem : BaseViewModel
    {
        private bool status;
        private FontAttributes fontAttributes;
        private Color titleColor;
        public Guid EventId { get; set; }
        public string Context { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime InsertDate { get; set; }
        /// <summary>
        /// Converts InsertDate to local time and formats it as 24-hour hours and minutes. A value
        /// of kind Unspecified is treated as UTC by ToLocalTime, and one of kind Local is left
        /// unchanged.
        /// </summary>
        public string InsertDateStr => $"{InsertDate.ToLocalTime():HH:mm}";

        
        public bool Status
        {
            get => status;
            // Both derived properties are set before the status itself. True gives bold text in
            // black, and false gives no font attributes and the grey color parsed from hex.
            set
            {
                FontAttributes = value ? FontAttributes.Bold : FontAttributes.None;
                TitleColor = value ? Color.Black : Color.FromHex("8f8f8f");
                SetProperty(ref status, value);
            }
        }

        public FontAttributes FontAttributes
        {
            get => fontAttributes;
            set => SetProperty(ref fontAttributes, value);
        }

        public Color TitleColor
        {
            get => titleColor;
            set => SetProperty(ref titleColor, value);
        }

        public AgentPushEventType EventType { get; set; } = AgentPushEventType.ShiftModified;
    }
}
