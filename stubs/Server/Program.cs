// Stand-in for the app's WFM server (not part of this repository): HTTPS on the address given by --urls, with the
// certificate from stubs/setup-cert.sh. It answers the calls BraneTec.Common makes: GET /Auth/NoService,
// POST /Auth/Registration and /Auth/SignIn (encrypted with the project's CryptFunctions, the certificate's
// thumbprint as pass phrase) and the web view pages (Pages.cs), all from data.json (override: --data or WFM_DATA).
// Registered PIN hashes are kept in a state file (--state or WFM_STATE, default ~/.wfm-stand-in/pins.json).
using System.Security.Cryptography.X509Certificates;
using BraneTec.Common.core.security;
using BraneTec.Common.Models;
using Newtonsoft.Json;

var builder = WebApplication.CreateBuilder(args);
var cfg = builder.Configuration;
var serverUrl = (cfg["urls"] ?? "https://127.0.0.1:5443").Split(';')[0].TrimEnd('/');
builder.WebHost.UseUrls(serverUrl);
var app = builder.Build();

var certPath = cfg["Kestrel:Certificates:Default:Path"]
    ?? throw new InvalidOperationException("Kestrel__Certificates__Default__Path is not set: see stubs/setup-cert.sh");
var thumbprint = X509Certificate2.CreateFromPem(File.ReadAllText(certPath)).Thumbprint;
var data = JsonConvert.DeserializeObject<WfmData>(File.ReadAllText(
    cfg["data"] ?? Environment.GetEnvironmentVariable("WFM_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
var statePath = cfg["state"] ?? Environment.GetEnvironmentVariable("WFM_STATE")
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".wfm-stand-in", "pins.json");
var pins = File.Exists(statePath)
    ? JsonConvert.DeserializeObject<Dictionary<Guid, string>>(File.ReadAllText(statePath))
    : new Dictionary<Guid, string>();
var pages = new Pages(data);

CryptFunctions Crypt() => new() { PassPhrase = thumbprint };

app.MapGet("/Auth/NoService", () => Results.Ok());
app.MapPost("/Auth/Registration", (HttpRequest r) => Auth(r, true));
app.MapPost("/Auth/SignIn", (HttpRequest r) => Auth(r, false));

foreach (var (path, render) in new (string, Func<Query, string>)[]
         {
             ("/Dashboard/Home", pages.Home), ("/Person/Day", pages.Day), ("/Person/Week", pages.Week),
             ("/Person/Month", pages.Month), ("/Person/GroupSchedule", pages.Group),
             ("/Person/Orgstructure", q => pages.Teams(q, data.OrgGroups, TreeType.Orgstructure)),
             ("/Person/Hierarchy", q => pages.Teams(q, data.Hierarchy, TreeType.Hierarchy)),
             ("/Person/PersonInfo", pages.PersonInfo), ("/Person/Avatar", pages.Avatar), ("/Person/MyReport", pages.MyReport),
             ("/Person/TimeAbsence", pages.TimeAbsence), ("/Person/HourSalaryRate", pages.HourSalaryRate),
             ("/Profile/PersonProfile", pages.Profile)
         })
    app.MapGet(path, (HttpRequest r) => Page(r, render));

foreach (var set in data.ControlSets.Where(c => c.ControlSet == "DynamicReport"))
    app.MapGet("/" + set.ServiceUrl.Trim('/'), (HttpRequest r) => Page(r, q => pages.Report(q, set)));

await app.StartAsync();
using (var qr = new CryptFunctions())
    foreach (var p in data.Persons)
        Console.WriteLine($"QR {p.FirstName} {p.LastName}: " + qr.StringToEString(
            $"{p.Code}|{p.FirstName}|{p.LastName}|{serverUrl}|{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}" + (p.Talmevik ? "|true" : ""), true));
await app.WaitForShutdownAsync();

// Registration keeps a hash of the PIN; sign-in checks the PIN against it. Errors travel inside the answer.
async Task<IResult> Auth(HttpRequest request, bool isRegistration)
{
    var crypt = Crypt();
    UserContext context;
    try
    {
        if (crypt.StringFromEString(request.Headers["API-Token"], true) != thumbprint) return Results.Unauthorized();
        var body = JsonConvert.DeserializeObject<Registration>(await new StreamReader(request.Body).ReadToEndAsync());
        context = crypt.ObjectFromEBytes<UserContext>(body.RegCode, true);
    }
    catch (Exception)
    {
        return Results.Unauthorized();
    }

    var person = data.Persons.FirstOrDefault(p => p.Code == context.PersonCode);
    UserIdentityStructure answer;
    if (person == null) answer = Failure(404, "Сотрудник не найден");
    else if (isRegistration)
    {
        lock (pins)
        {
            pins[person.Code] = crypt.GetHash(context.Pin);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(statePath)));
            File.WriteAllText(statePath, JsonConvert.SerializeObject(pins));
        }
        answer = Identity(person);
    }
    else if (!pins.TryGetValue(person.Code, out var hash)) answer = Failure(403, "Устройство не зарегистрировано");
    else answer = await crypt.Verify(context.Pin, hash) ? Identity(person) : Failure(401, "Введен неверный PIN - код");

    return Results.Text(JsonConvert.SerializeObject(new Registration { RegCode = crypt.BytesFromObject(answer, true) }),
        "application/json");
}

UserIdentityStructure Failure(int code, string message) => new() { ReturnCode = code, ReturnMessage = message };

UserIdentityStructure Identity(Person p) => new()
{
    PersonIdentity = new RawPersonIdentity
    {
        id = p.Code, pid = p.Code, employment_number = p.EmploymentNumber, time_zone_code = p.TimeZone,
        ad_account = p.AdAccount, first_name = p.FirstName, middle_name = p.MiddleName, last_name = p.LastName,
        email = p.Email, org_id = p.Org, employment_start_date = p.EmploymentStart, hourly_pay_rate = p.HourlyRate,
        is_talmevik = p.Talmevik
    },
    RoleBag = p.Roles,
    SecurityOrgDelegates = data.OrgGroups.Where(g => data.Under(g.Id, p.Org, data.OrgGroups))
        .Select(g => new RawSecurityOrgDelegates { org_group = g.Id }).ToList(),
    ApplicationControlSets = data.ControlSets,
    ApplicationParameters = data.Parameters,
    ReturnCode = 200
};

// A page needs the app's view token of a registered person.
IResult Page(HttpRequest request, Func<Query, string> render)
{
    Person me;
    try
    {
        var token = Crypt().ObjectFromEString<ViewToken>(request.Headers["API-Token"], true);
        me = data.Persons.FirstOrDefault(p => p.Code == token.PersonCode && pins.ContainsKey(p.Code));
    }
    catch (Exception)
    {
        me = null;
    }
    if (me == null) return Results.Unauthorized();

    var q = request.Query;
    var date = DateTime.TryParseExact((string)q["date"] ?? q["reportDate"], "yyyy-MM-dd", null,
        System.Globalization.DateTimeStyles.None, out var d) ? d : DateTime.Today;
    var who = data.Persons.FirstOrDefault(p => p.Code.ToString() == q["selectedPerson"])
              ?? data.Persons.FirstOrDefault(p => p.AdAccount == q["selectedAdAccount"]) ?? me;
    var teams = ((string)q["teams"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
        .Select(t => Guid.TryParse(t, out var g) ? g : Guid.Empty).ToList();
    if (teams.Count == 0) teams.Add(me.Org);
    return Results.Content(render(new Query(me, who, date, teams, q["timezone"], q["agentName"])), "text/html; charset=utf-8");
}

record Query(Person Me, Person Who, DateTime Date, List<Guid> Teams, string TimeZone, string AgentName);

class Registration
{
    public byte[] RegCode { get; set; }
}

class ViewToken
{
    public Guid HostId { get; set; }
    public Guid PersonCode { get; set; }
    public bool IsTalmevik { get; set; }
    public bool IsAdmin { get; set; }
}
