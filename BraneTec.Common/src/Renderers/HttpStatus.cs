namespace BraneTec.Common.Renderers
{
    using System.Xml.Serialization;
    using BraneTec.Common.core.events;

    /// <summary>
    /// Represents the method that will handle the HttpStatusEventArgs event
    /// </summary>
    public delegate void HttpStatus(HttpStatusEventArgs code);
}
