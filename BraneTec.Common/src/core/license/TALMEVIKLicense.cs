/*
 * Holds license terms read from XML and answers whether a named module is enabled; a module counts
 * only if its key exists and its flag is true. ParseLicenses takes the first element of each tag
 * and adds to Modules rather than replacing it, so it expects a fresh instance.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Xml;

namespace BraneTec.Common.core.license;

public class TALMEVIKLicense
{
    // ReSharper disable UnusedAutoPropertyAccessor.Global
    public string CustomerName { get; set; }
    public DateTime ExpirationDate { get; set; }
    public int MaxActiveEmployees { get; set; }
    public Dictionary<string, bool> Modules { get; set; } = new();
    public int MajorVersion { get; set; }

    public bool IsInfrastructureEnabled => Modules.Count > 0 && Modules.ContainsKey("Infrastructure") && Modules["Infrastructure"];
    public bool IsAdapterServiceEnabled => Modules.Count > 0 && Modules.ContainsKey("AdapterService") && Modules["AdapterService"];
    public bool IsContextKeeperEnabled => Modules.Count > 0 && Modules.ContainsKey("ContextKeeper") && Modules["ContextKeeper"];
    
    public void ParseLicenses(XmlDocument license)
    {
        CustomerName = license.GetElementsByTagName("CustomerName")[0]!.InnerText;
        ExpirationDate = DateTime.Parse(license.GetElementsByTagName("ExpirationDate")[0]!.InnerText);
        MaxActiveEmployees = int.Parse(license.GetElementsByTagName("MaxActiveEmployees")[0]!.InnerText);
        MajorVersion = int.Parse(license.GetElementsByTagName("MajorVersion")[0]!.InnerText);
        // Each child of the first BraneTec element must be an element whose text bool.Parse
        // accepts. Any other node type fails the cast. A repeated name, or a second call on the
        // same instance, makes Dictionary.Add throw.
        foreach (XmlElement module in license.GetElementsByTagName("BraneTec")[0]!.ChildNodes)
        {
            Modules.Add(module.Name, bool.Parse(module.InnerText));
        }
    }
}
