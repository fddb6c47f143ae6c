// Stand-in for the WFM server's web pages (not part of this repository): small HTML pages rendered from data.json and
// the query the app sends. Clicks are elements whose onclick calls the bridge functions the app's web view injects:
// invokeCSharpAction(...) (the view's action 1) and invokeCodeAction1(...) (action 2), with the payload each view reads.
using System.Globalization;
using System.Net;
using System.Text;
using BraneTec.Common.core.events;
using BraneTec.Common.Models;
using Newtonsoft.Json;

class Pages(WfmData data)
{
    const string Action1 = "invokeCSharpAction", Action2 = "invokeCodeAction1";
    static readonly CultureInfo Russian = CultureInfo.GetCultureInfo("ru-RU");

    static string H(string text) => WebUtility.HtmlEncode(text);
    static string P(string text) => $"<p>{H(text)}</p>";
    static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    static string Fmt(DateTime d, string format) => d.ToString(format, Russian);
    static string Num(double v) => v.ToString("0.##", Russian);
    static string Name(Person p) => $"{p.LastName} {p.FirstName} {p.MiddleName}";
    static string Short(Person p) => $"{p.LastName} {p.FirstName[0]}. {p.MiddleName[0]}.";
    static string B64(object o) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)));
    static IEnumerable<DateTime> MonthDays(DateTime d) =>
        Enumerable.Range(0, DateTime.DaysInMonth(d.Year, d.Month)).Select(i => new DateTime(d.Year, d.Month, 1 + i));

    static string Html(string title, params IEnumerable<string> parts) =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{H(title)}</title></head><body><h1>{H(title)}</h1>{string.Concat(parts)}<p>Загружено в {DateTime.Now:HH:mm:ss.fff}</p></body></html>";

    /// <summary>An element with a unique text whose click passes the argument (text or JSON) as a JS string literal</summary>
    static string Click(string function, string text, object argument)
    {
        var arg = (argument as string ?? JsonConvert.SerializeObject(argument)).Replace("\\", "\\\\").Replace("'", "\\'");
        return $"<p><a onclick=\"{H($"{function}('{arg}')")}\">{H(text)}</a></p>";
    }

    string Pick(string function, string text, DateTime d, bool refresh = true) => Click(function, text,
        new ScheduleViewJsInfo { SelectedDate = Iso(d), HolidayName = data.Holiday(d) ?? "", DoRefresh = refresh });

    static string Route(string function, string text, string controlSet, string route, ApplicationControlSet set = null) =>
        Click(function, text, new RouteInfo
        {
            ApplicationTitle = text, ControlSet = controlSet, ApplicationRoute = route,
            ServiceUrl = set?.ServiceUrl, ServiceUrlParams = set?.ServiceUrlParams
        });

    static string Shift(PersonDayTemplate t) => t.DayType == ScheduleDayType.DayOff
        ? t.ShiftCategoryDescription
        : $"{t.ShiftCategoryDescription} ({t.ShiftCategoryShortName}) {t.ShiftStartTime:HH:mm}–{t.ShiftEndTime:HH:mm}";

    static double Hours(PersonDayTemplate t) => t.ActivityDay.Where(a => a.in_paid_time).Sum(a => (a.EndTime - a.StartTime).TotalHours);

    static string Activities(PersonDayTemplate t) => t.ActivityDay.Count == 0 ? "" : "<table>" + string.Concat(t.ActivityDay.Select(a =>
        $"<tr><td>{a.StartTime:HH:mm}–{a.EndTime:HH:mm}</td><td>{H(a.Name)}</td><td>{H(a.ActivityTypeDescription)}</td></tr>")) + "</table>";

    string DayFacts(Person p, DateTime d, Person me)
    {
        var t = data.Day(p, d, me);
        var holiday = data.Holiday(d);
        return P(Fmt(d, "d MMMM yyyy, dddd")) + (holiday == null ? "" : P("Праздник: " + holiday)) + P(Shift(t)) + Activities(t)
               + string.Concat(data.EventsOf(p, d).Select(e => P($"Событие {e.Time}: {e.Title}")));
    }

    public string Home(Query q)
    {
        var links = new List<string>
        {
            Route(Action1, "День", "ApplicationView", "main/home/day"),
            Route(Action1, "Неделя", "ApplicationView", "main/home/week"),
            Route(Action1, "Месяц", "ApplicationView", "main/home/month")
        };
        if (q.Me.Roles.Any(r => r.template_name == "Res_EmployeePortalGroupSchedule"))
            links.Add(Route(Action1, "Расписание группы", "ApplicationView", "main/home/group_schedule"));
        if (q.Me.Roles.Any(r => r.type_name == "Res_EmployeePortalPersonViewMyReport"))
            links.Add(Route(Action1, "Мой отчет", "ApplicationView", "main/home/my_report"));
        links.AddRange(data.ControlSets.Where(s => s.IsVisible && s.IsMobileUi).OrderBy(s => s.PrintOrder)
            .Select(s => Route(Action1, s.ViewTitle, s.ControlSet, s.ApplicationRoute, s)));
        links.Add(Route(Action1, "Меню", "Options", ""));
        return Html("Главная", [P($"Здравствуйте, {q.Me.FirstName} {q.Me.MiddleName}!"), P("Сегодня:"), DayFacts(q.Me, q.Date, q.Me), .. links]);
    }

    public string Day(Query q) => Html("День", P(Name(q.Who)), q.TimeZone == null ? "" : P("Часовой пояс: " + q.TimeZone),
        DayFacts(q.Who, q.Date, q.Me), Pick(Action1, "Предыдущий день", q.Date.AddDays(-1)),
        Pick(Action1, "Сегодня", DateTime.Today), Pick(Action1, "Следующий день", q.Date.AddDays(1)));

    public string Week(Query q)
    {
        var start = q.Date.AddDays(-(((int)q.Date.DayOfWeek + 6) % 7));
        var days = Enumerable.Range(0, 7).Select(i => start.AddDays(i)).Select(d =>
            Pick(Action1, Fmt(d, "ddd, d MMMM"), d, false) + P(Shift(data.Day(q.Who, d, q.Me)) + Suffix(data.Holiday(d))));
        return Html("Неделя", [P(Name(q.Who)), P($"{Fmt(start, "d MMMM")} – {Fmt(start.AddDays(6), "d MMMM yyyy")}"), .. days,
            Pick(Action1, "Предыдущая неделя", q.Date.AddDays(-7)), Pick(Action1, "Следующая неделя", q.Date.AddDays(7))]);
    }

    static string Suffix(string holiday) => holiday == null ? "" : $", {holiday}";

    public string Month(Query q)
    {
        var days = MonthDays(q.Date).Select(d => (d, t: data.Day(q.Who, d, q.Me))).Select(x =>
            Pick(Action1, Fmt(x.d, "d MMMM, ddd"), x.d, false) + P($"{x.t.ShiftCategoryShortName} {Num(Hours(x.t))} ч" + Suffix(data.Holiday(x.d))));
        return Html("Месяц", [P(Name(q.Who)), P(Fmt(q.Date, "MMMM yyyy")), .. days,
            Pick(Action1, "Предыдущий месяц", q.Date.AddDays(1 - q.Date.Day).AddMonths(-1)),
            Pick(Action1, "Следующий месяц", q.Date.AddDays(1 - q.Date.Day).AddMonths(1))]);
    }

    public string Group(Query q)
    {
        var holiday = data.Holiday(q.Date);
        var teams = q.Teams.Select(t => data.OrgGroups.Concat(data.Hierarchy).FirstOrDefault(g => g.Id == t)?.Name).Where(n => n != null);
        var persons = data.Members(q.Teams).Select(p =>
        {
            var t = data.Day(p, q.Date, q.Me);
            return Click(Action2, Short(p), new
            {
                personData = B64(t),
                scheduleData = B64(new ScheduleDayTemplate
                {
                    DayName = Fmt(q.Date, "dddd"), DayInWeek = (int)q.Date.DayOfWeek, IsHoliday = holiday != null,
                    HolidayName = holiday ?? "", IsWeekEnd = q.Date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday
                }),
                hierarchy = B64(new RennovanSelectedHierarchy
                {
                    SelectedTeamCode = p.Org, SelectedTeamName = data.OrgGroups.FirstOrDefault(g => g.Id == p.Org)?.Name, IsCompletedCall = true
                }),
                hasSelf = p == q.Me
            }) + P(Shift(t) + (p == q.Who ? " (выбран)" : ""));
        });
        return Html("Расписание группы", [P(Fmt(q.Date, "d MMMM yyyy, dddd") + Suffix(holiday)), P("Команды: " + string.Join(", ", teams)),
            .. persons, Pick(Action1, "Предыдущий день", q.Date.AddDays(-1)), Pick(Action1, "Следующий день", q.Date.AddDays(1))]);
    }

    public string Teams(Query q, List<Group> tree, TreeType type)
    {
        string Level(Guid? parent) => string.Concat(tree.Where(g => g.Parent == parent).Select(g =>
            "<div style=\"margin-left:1em\">" + Click(Action1, g.Name, new SelectedTeams { Groups = [g.Id], TreeType = type })
            + P($"Сотрудников: {data.Members([g.Id]).Count()}" + (q.Teams.Contains(g.Id) ? ", выбрано" : "")) + Level(g.Id) + "</div>"));
        return Html(type == TreeType.Hierarchy ? "Иерархия" : "Оргструктура", P(Fmt(q.Date, "d MMMM yyyy")), Level(null));
    }

    public string PersonInfo(Query q)
    {
        var me = q.Me;
        return Html("Информация о сотруднике", P(Name(me)), P("Табельный номер: " + me.EmploymentNumber),
            P("Подразделение: " + data.OrgGroups.FirstOrDefault(g => g.Id == me.Org)?.Name),
            P("Команда: " + data.Hierarchy.FirstOrDefault(g => g.Id == me.Unit)?.Name),
            P("Дата приема: " + Fmt(me.EmploymentStart, "d MMMM yyyy")), P("Часовой пояс: " + me.TimeZone),
            P("Роли: " + string.Join(", ", me.Roles.Select(r => r.ft_description))));
    }

    public string Avatar(Query q) => Html($"{q.Me.FirstName[0]}{q.Me.LastName[0]}", P(Name(q.Me)));

    public string Profile(Query q) => Html("Профиль", P(Name(q.Me)), P("Учетная запись: " + q.Me.AdAccount),
        P("Электронная почта: " + q.Me.Email), P("Часовой пояс: " + q.Me.TimeZone), P("PIN - код задан"));

    public string MyReport(Query q)
    {
        var days = MonthDays(q.Date).Select(d => (d, t: data.Day(q.Who, d, q.Me))).ToList();
        var shifts = days.Where(x => x.t.DayType == ScheduleDayType.Shift).ToList();
        return Html("Мой отчет", [P(Name(q.Who)), P(Fmt(q.Date, "MMMM yyyy")),
            P($"Смен: {shifts.Count}, часов: {Num(shifts.Sum(x => Hours(x.t)))}"),
            .. days.Select(x => Click(Action1, Fmt(x.d, "d MMMM"), $"{Iso(x.d)}|{data.Holiday(x.d)}|x")
                                + P($"{x.t.ShiftCategoryShortName} {Num(Hours(x.t))} ч" + Suffix(data.Holiday(x.d)))),
            .. data.ControlSets.Where(s => s.ControlSet == "DynamicReport")
                .Select(s => Route(Action2, s.ViewTitle, s.ControlSet, s.ApplicationRoute, s)),
            Route(Action2, "Главная", "TabView", "main/home")]);
    }

    public string TimeAbsence(Query q)
    {
        var team = data.Members(q.Teams).ToList();
        return Html("Отсутствия", [P("Команды: " + string.Join(", ", data.OrgGroups.Concat(data.Hierarchy).Where(g => q.Teams.Contains(g.Id)).Select(g => g.Name))),
            .. Enumerable.Range(0, 3).Select(i => q.Date.AddDays(i)).Select(d => $"<h2>{H(Fmt(d, "d MMMM, dddd") + Suffix(data.Holiday(d)))}</h2>"
                + string.Concat(team.Select(p => P($"{Short(p)}: {Shift(data.Day(p, d, q.Me))}"))))]);
    }

    public string HourSalaryRate(Query q)
    {
        var days = MonthDays(q.Date).Select(d => (d, h: Hours(data.Day(q.Me, d, q.Me)))).Where(x => x.h > 0).ToList();
        var rate = (double)q.Me.HourlyRate;
        return Html("Заработок по часовой ставке", [P(Name(q.Me)), P(Fmt(q.Date, "MMMM yyyy")), P($"Ставка: {Num(rate)} ₽/ч"),
            .. days.Select(x => P($"{Fmt(x.d, "d MMMM")}: {Num(x.h)} ч — {Num(x.h * rate)} ₽")),
            P($"Итого: {Num(days.Sum(x => x.h))} ч — {Num(days.Sum(x => x.h) * rate)} ₽")]);
    }

    /// <summary>A report from the control sets: "[day]" shows the day's activities, otherwise the month's days</summary>
    public string Report(Query q, ApplicationControlSet set)
    {
        var byDay = set.ServiceUrlParams == "[day]";
        var days = byDay ? [q.Date] : MonthDays(q.Date).ToList();
        var rows = days.Select(d => (d, t: data.Day(q.Who, d, q.Me))).ToList();
        var first = q.Date.AddDays(1 - q.Date.Day);
        return Html(set.ViewTitle, [P(string.IsNullOrEmpty(q.AgentName) ? Name(q.Who) : q.AgentName),
            P(byDay ? Fmt(q.Date, "d MMMM yyyy, dddd") : Fmt(q.Date, "MMMM yyyy")),
            byDay ? P(Shift(rows[0].t)) + Activities(rows[0].t)
                  : string.Concat(rows.Select(x => P($"{Fmt(x.d, "d MMMM, ddd")}: {x.t.ShiftCategoryShortName} {Num(Hours(x.t))} ч"))),
            P($"Итого: {Num(rows.Sum(x => Hours(x.t)))} ч"),
            byDay ? Pick(Action2, "Предыдущий день", q.Date.AddDays(-1)) : Pick(Action2, "Предыдущий месяц", first.AddMonths(-1)),
            byDay ? Pick(Action2, "Следующий день", q.Date.AddDays(1)) : Pick(Action2, "Следующий месяц", first.AddMonths(1)),
            .. data.ControlSets.Where(s => s.ControlSet == "DynamicReport" && s != set)
                .Select(s => Route(Action1, s.ViewTitle, s.ControlSet, s.ApplicationRoute, s)),
            Route(Action1, "Главная", "TabView", "main/home")]);
    }
}

class WfmData
{
    public DateTime Anchor { get; set; }
    public List<Group> OrgGroups { get; set; } = [];
    public List<Group> Hierarchy { get; set; } = [];
    public List<Person> Persons { get; set; } = [];
    public Dictionary<string, Shift> Shifts { get; set; } = [];
    public List<Holiday> Holidays { get; set; } = [];
    public List<Event> Events { get; set; } = [];
    public List<ApplicationControlSet> ControlSets { get; set; } = [];
    public List<ApplicationParameters> Parameters { get; set; } = [];

    /// <summary>Whether the node is the team or below it in the tree</summary>
    public bool Under(Guid node, Guid team, List<Group> tree)
    {
        for (Guid? n = node; n != null; n = tree.FirstOrDefault(g => g.Id == n)?.Parent)
            if (n == team) return true;
        return false;
    }

    public IEnumerable<Person> Members(List<Guid> teams) =>
        Persons.Where(p => teams.Any(t => Under(p.Org, t, OrgGroups) || Under(p.Unit, t, Hierarchy)));

    public string Holiday(DateTime d) => Holidays.FirstOrDefault(h => h.Date == d.ToString("MM-dd", CultureInfo.InvariantCulture))?.Name;

    public IEnumerable<Event> EventsOf(Person p, DateTime d) =>
        Events.Where(e => e.Weekday == d.DayOfWeek && (e.Org == null || Under(p.Org, e.Org.Value, OrgGroups)));

    /// <summary>The person's day from the pattern, which repeats from the anchor date (one letter a day, a key of Shifts)</summary>
    public PersonDayTemplate Day(Person p, DateTime date, Person me)
    {
        date = date.Date;
        var n = p.Pattern.Length;
        var shift = Shifts[p.Pattern[((date - Anchor).Days % n + n) % n].ToString()];
        var day = new PersonDayTemplate
        {
            Team = p.Org, TeamCode = p.Org, PersonCode = p.Code, AdAccount = p.AdAccount, FirstName = p.FirstName,
            LastName = p.LastName, MiddleName = p.MiddleName, IsSelf = p == me, ShiftStartTime = date, ShiftEndTime = date,
            ShiftCategoryDescription = shift.Name, ShiftCategoryShortName = shift.Short,
            ShiftCategoryDisplayColorHtml = shift.Color, DayType = shift.Type
        };
        var previous = date;
        foreach (var a in shift.Activities)
        {
            var from = date + TimeSpan.Parse(a.From, CultureInfo.InvariantCulture);
            if (from < previous) from = from.AddDays(1);
            var to = date + TimeSpan.Parse(a.To, CultureInfo.InvariantCulture);
            while (to <= from) to = to.AddDays(1);
            previous = to;
            day.ActivityDay.Add(new ActivityDayTemplate
            {
                OrderIndex = day.ActivityDay.Count, StartTime = from, EndTime = to, Name = a.Name, ActivityType = a.Type,
                IsBaseActivity = day.ActivityDay.Count == 0, in_paid_time = !a.Unpaid, in_work_time = !a.Unpaid, in_contract_time = !a.Unpaid,
                in_ready_time = !a.Unpaid && a.Type == ActivityDayType.Activity, BackgroundColor = shift.Color, Color = "#000"
            });
        }
        if (day.ActivityDay.Count > 0) (day.ShiftStartTime, day.ShiftEndTime) = (day.ActivityDay[0].StartTime, day.ActivityDay[^1].EndTime);
        return day;
    }
}

record Person(Guid Code, string FirstName, string LastName, string MiddleName, Guid Org, Guid Unit, string TimeZone,
    string AdAccount, string Email, string EmploymentNumber, DateTime EmploymentStart, decimal HourlyRate, bool Talmevik,
    string Pattern, List<RawRoleBag> Roles);

record Group(Guid Id, string Name, Guid? Parent);

record Shift(string Name, string Short, string Color, ScheduleDayType Type, List<Activity> Activities);

record Activity(string Name, string From, string To, ActivityDayType Type, bool Unpaid);

record Holiday(string Date, string Name);

record Event(DayOfWeek Weekday, string Time, string Title, Guid? Org);
