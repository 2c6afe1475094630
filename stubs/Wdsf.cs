// Stand-in for Wdsf.Api.Client, the WDSF's API client, and for the WDSF API service behind it; neither
// can be had here. This is a local stand-in for the client and the service: it keeps the records in a
// local store, the folder that web.config's appSetting "WdsfStore" names (under the site's folder when
// relative), one JSON file per kind
// (users, competitions, persons, couples, officials, participants). It keeps only the members the site calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Wdsf.Api.Client.Models;

namespace Wdsf.Api.Client
{
    public enum WdsfEndpoint { Demo }

    public class Client : IDisposable
    {
        static readonly object storeLock = new object();
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { Converters = { new ScoreConverter() } };

        readonly string folder;

        public string LastApiMessage { get; private set; }

        /// <summary>Signs in against users.json; a refused login throws. Every endpoint uses the same store.</summary>
        public Client(string user, string password, WdsfEndpoint ep)
        {
            folder = ConfigurationManager.AppSettings["WdsfStore"];
            if (string.IsNullOrEmpty(folder))
                throw Fail("The appSetting WdsfStore is not set");
            folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);   // a relative folder is under the site's
            lock (storeLock)
            {
                // The stub checks the credentials itself against plain entries in users.json when
                // the client is built. The real client passes them to the WDSF service instead.
                if (!Load<UserRecord>("users.json").Any(u => u.User == user && u.Password == password))
                    throw Fail("Login refused for user " + user);
            }
        }

        /// <summary>Nothing is held open between calls.</summary>
        public void Dispose()
        {
        }

        public IList<Competition> GetCompetitions(Dictionary<string, string> filter)
        {
            lock (storeLock)
            {
                IEnumerable<CompetitionRecord> list = Load<CompetitionRecord>("competitions.json");
                string location, from, to;
                if (filter.TryGetValue("location", out location))
                    list = list.Where(c => Contains(c.Location, location));
                if (filter.TryGetValue("from", out from))
                    list = list.Where(c => c.Date >= ParseDate(from));
                if (filter.TryGetValue("to", out to))
                    list = list.Where(c => c.Date <= ParseDate(to));
                return list.Select(c => new Competition { Id = c.Id, Name = c.Name }).ToList();
            }
        }

        public CompetitionDetail GetCompetition(int id)
        {
            lock (storeLock)
            {
                CompetitionRecord c = Load<CompetitionRecord>("competitions.json").FirstOrDefault(r => r.Id == id);
                if (c == null)
                    throw Fail("Competition " + id + " not found");
                return new CompetitionDetail { Id = c.Id, Status = c.Status };
            }
        }

        public bool UpdateCompetition(CompetitionDetail competition)
        {
            lock (storeLock)
            {
                List<CompetitionRecord> list = Load<CompetitionRecord>("competitions.json");
                CompetitionRecord c = list.FirstOrDefault(r => r.Id == competition.Id);
                if (c == null)
                    return Refuse("Competition " + competition.Id + " not found");
                c.Status = competition.Status;
                Store("competitions.json", list);
                return true;
            }
        }

        public IList<Official> GetOfficials(int competitionId)
        {
            lock (storeLock)
            {
                List<PersonRecord> persons = Load<PersonRecord>("persons.json");
                List<Official> result = new List<Official>();
                foreach (OfficialRecord o in Load<OfficialRecord>("officials.json").Where(r => r.CompetitionId == competitionId))
                {
                    PersonRecord p = persons.FirstOrDefault(r => r.Min == o.Min);
                    // the adjudicator's letter as "(A)"; a chairman has none: "()"
                    string name = (p != null ? FullName(p) : "MIN " + o.Min) + " (" + o.AdjudicatorChar + ")";
                    result.Add(new Official { Id = o.Id, Name = name, Nationality = p != null ? p.Country : "" });
                }
                return result;
            }
        }

        public int SaveOfficial(OfficialDetail official)
        {
            lock (storeLock)
            {
                if (!Load<CompetitionRecord>("competitions.json").Any(r => r.Id == official.CompetitionId))
                    throw Fail("Competition " + official.CompetitionId + " not found");
                if (!Load<PersonRecord>("persons.json").Any(r => r.Min == official.Min))
                    throw Fail("Person with MIN " + official.Min + " not found");
                List<OfficialRecord> list = Load<OfficialRecord>("officials.json");
                OfficialRecord o = Copy<OfficialRecord>(official);
                // The stub numbers a new official itself: the highest stored Id plus one, or 1 for
                // an empty file, so stored ids 3 and 7 give 8. The real WDSF service assigns ids
                // on its side.
                o.Id = list.Count == 0 ? 1 : list.Max(r => r.Id) + 1;
                list.Add(o);
                Store("officials.json", list);
                return o.Id;
            }
        }

        public bool DeleteOfficial(int id)
        {
            lock (storeLock)
            {
                List<OfficialRecord> list = Load<OfficialRecord>("officials.json");
                if (list.RemoveAll(r => r.Id == id) == 0)
                    return Refuse("Official " + id + " not found");
                Store("officials.json", list);
                return true;
            }
        }

        public IList<ParticipantCouple> GetCoupleParticipants(int competitionId)
        {
            lock (storeLock)
            {
                List<CoupleDetail> couples = Load<CoupleDetail>("couples.json");
                List<ParticipantCouple> result = new List<ParticipantCouple>();
                foreach (ParticipantRecord p in Load<ParticipantRecord>("participants.json").Where(r => r.CompetitionId == competitionId))
                {
                    CoupleDetail c = couples.FirstOrDefault(r => r.Id == p.CoupleId);
                    result.Add(new ParticipantCouple
                    {
                        Id = p.Id,
                        StartNumber = p.StartNumber,
                        Couple = c != null ? c.Name : p.CoupleId,
                        Country = c != null ? c.Country : ""
                    });
                }
                return result;
            }
        }

        public ParticipantCoupleDetail GetCoupleParticipant(int id)
        {
            lock (storeLock)
            {
                ParticipantRecord p = Load<ParticipantRecord>("participants.json").FirstOrDefault(r => r.Id == id);
                if (p == null)
                    throw Fail("Participant " + id + " not found");
                return Copy<ParticipantCoupleDetail>(p);
            }
        }

        public int SaveCoupleParticipant(ParticipantCoupleDetail participant)
        {
            lock (storeLock)
            {
                if (!Load<CompetitionRecord>("competitions.json").Any(r => r.Id == participant.CompetitionId))
                    throw Fail("Competition " + participant.CompetitionId + " not found");
                if (!Load<CoupleDetail>("couples.json").Any(r => r.Id == participant.CoupleId))
                    throw Fail("Couple " + participant.CoupleId + " not found");
                List<ParticipantRecord> list = Load<ParticipantRecord>("participants.json");
                ParticipantRecord p = Copy<ParticipantRecord>(participant);
                p.Id = list.Count == 0 ? 1 : list.Max(r => r.Id) + 1;
                list.Add(p);
                Store("participants.json", list);
                return p.Id;
            }
        }

        /// <summary>The participant is the one of the same competition and couple.</summary>
        public bool UpdateCoupleParticipant(ParticipantCoupleDetail participant)
        {
            lock (storeLock)
            {
                List<ParticipantRecord> list = Load<ParticipantRecord>("participants.json");
                int i = list.FindIndex(r => r.CompetitionId == participant.CompetitionId && r.CoupleId == participant.CoupleId);
                if (i < 0)
                    return Refuse("Couple " + participant.CoupleId + " is not a participant of competition " + participant.CompetitionId);
                ParticipantRecord p = Copy<ParticipantRecord>(participant);
                p.Id = list[i].Id;
                list[i] = p;
                Store("participants.json", list);
                return true;
            }
        }

        public bool DeleteCoupleParticipant(int id)
        {
            lock (storeLock)
            {
                List<ParticipantRecord> list = Load<ParticipantRecord>("participants.json");
                if (list.RemoveAll(r => r.Id == id) == 0)
                    return Refuse("Participant " + id + " not found");
                Store("participants.json", list);
                return true;
            }
        }

        /// <summary>Filters: "name" (a comma list of name parts, e.g. "Surname, Name", each part of the name or
        /// surname) and "type" (a comma list, any of the person's types).</summary>
        public IList<Person> GetPersons(Dictionary<string, string> filter)
        {
            lock (storeLock)
            {
                IEnumerable<PersonRecord> list = Load<PersonRecord>("persons.json");
                string name, type;
                if (filter.TryGetValue("name", out name))
                    list = list.Where(p => NameMatches(FullName(p), name));
                if (filter.TryGetValue("type", out type))
                {
                    string[] types = Split(type);
                    list = list.Where(p => Split(p.Type).Any(t => types.Contains(t, StringComparer.OrdinalIgnoreCase)));
                }
                return list.Select(p => new Person { Min = p.Min, Name = FullName(p), Country = p.Country }).ToList();
            }
        }

        public PersonDetail GetPerson(int min)
        {
            lock (storeLock)
            {
                PersonRecord p = Load<PersonRecord>("persons.json").FirstOrDefault(r => r.Min == min);
                if (p == null)
                    throw Fail("Person with MIN " + min + " not found");
                return Copy<PersonDetail>(p);
            }
        }

        /// <summary>Filters: "name" (a comma list of name parts, each part of the couple's name) and "min"
        /// ("man's MIN,woman's MIN").</summary>
        public IList<Couple> GetCouples(Dictionary<string, string> filter)
        {
            lock (storeLock)
            {
                IEnumerable<CoupleDetail> list = Load<CoupleDetail>("couples.json");
                string name, min;
                if (filter.TryGetValue("name", out name))
                    list = list.Where(c => NameMatches(c.Name, name));
                if (filter.TryGetValue("min", out min))
                {
                    string[] mins = (min ?? "").Split(',');
                    int man, woman;
                    if (mins.Length != 2 || !int.TryParse(mins[0].Trim(), out man) || !int.TryParse(mins[1].Trim(), out woman))
                        return new List<Couple>();
                    list = list.Where(c => c.ManMin == man && c.WomanMin == woman);
                }
                return list.Select(c => new Couple { Id = c.Id, Name = c.Name, Country = c.Country }).ToList();
            }
        }

        public CoupleDetail GetCouple(string id)
        {
            lock (storeLock)
            {
                CoupleDetail c = Load<CoupleDetail>("couples.json").FirstOrDefault(r => r.Id == id);
                if (c == null)
                    throw Fail("Couple " + id + " not found");
                return c;
            }
        }

        /// <summary>Refuses a couple whose man and woman (both by MIN) already form one.</summary>
        public string SaveCouple(CoupleDetail couple)
        {
            lock (storeLock)
            {
                List<CoupleDetail> list = Load<CoupleDetail>("couples.json");
                CoupleDetail same = list.FirstOrDefault(r => couple.ManMinSpecified && couple.WomanMinSpecified
                    && r.ManMin == couple.ManMin && r.WomanMin == couple.WomanMin);
                if (same != null)
                    throw Fail("Couple " + couple.ManMin + "/" + couple.WomanMin + " already exists as " + same.Id);
                CoupleDetail c = Copy<CoupleDetail>(couple);
                // The stub builds the couple id from the highest trailing number of the stored ids
                // plus one. For example, "rls-4" and "rls-12" give "rls-13", and an id whose tail
                // is not a number counts as 0. The real WDSF service assigns couple ids itself.
                c.Id = "rls-" + (list.Select(r => IdNumber(r.Id)).DefaultIfEmpty(0).Max() + 1);
                list.Add(c);
                Store("couples.json", list);
                return c.Id;
            }
        }

        public bool UpdateCouple(CoupleDetail couple)
        {
            lock (storeLock)
            {
                List<CoupleDetail> list = Load<CoupleDetail>("couples.json");
                int i = list.FindIndex(r => r.Id == couple.Id);
                if (i < 0)
                    return Refuse("Couple " + couple.Id + " not found");
                list[i] = Copy<CoupleDetail>(couple);
                Store("couples.json", list);
                return true;
            }
        }

        List<T> Load<T>(string file)
        {
            string path = Path.Combine(folder, file);
            if (!File.Exists(path))
                return new List<T>();
            try
            {
                return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path), settings) ?? new List<T>();
            }
            catch (JsonException e)
            {
                throw Fail("The store's " + file + " cannot be read: " + e.Message);
            }
        }

        void Store<T>(string file, List<T> list)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, file), JsonConvert.SerializeObject(list, Formatting.Indented, settings));
        }

        static T Copy<T>(object value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, settings), settings);
        }

        Exception Fail(string message)
        {
            LastApiMessage = message;
            return new Exception(message, new RequestRefusedException(message));
        }

        bool Refuse(string message)
        {
            LastApiMessage = message;
            return false;
        }

        static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static bool NameMatches(string text, string parts)
        {
            return Split(parts).All(part => Contains(text, part));
        }

        static string FullName(PersonDetail p)
        {
            return (p.Name + " " + p.Surname).Trim();
        }

        static string[] Split(string list)
        {
            return (list ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        static DateTime ParseDate(string date)
        {
            return DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        static int IdNumber(string id)
        {
            int n;
            return id != null && int.TryParse(id.Substring(id.LastIndexOf('-') + 1), out n) ? n : 0;
        }
    }

    /// <summary>The service's answer to a refused request, carried as the InnerException of what the client
    /// throws. Its text starts with the 41 characters "Wdsf.Api.Client.RequestRefusedException: ", the
    /// length of the real client's prefix, which the site cuts off before showing the message.</summary>
    internal class RequestRefusedException : Exception
    {
        public RequestRefusedException(string message) : base(message)
        {
        }
    }

    // Records of the store beside the models' own fields.
    internal class UserRecord
    {
        public string User { get; set; }
        public string Password { get; set; }
    }

    internal class CompetitionRecord
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public DateTime Date { get; set; }
        public string Status { get; set; }
    }

    internal class PersonRecord : PersonDetail
    {
        /// <summary>A comma list such as "Athlete" or "Adjudicator,Chairman".</summary>
        public string Type { get; set; }
    }

    internal class OfficialRecord : OfficialDetail
    {
        public int Id { get; set; }
    }

    internal class ParticipantRecord : ParticipantCoupleDetail
    {
        public int Id { get; set; }
    }

    /// <summary>Reads a stored score as a FinalScore when it has a Rank, else as a MarkScore.</summary>
    internal class ScoreConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Score);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            JObject o = JObject.Load(reader);
            if (o.GetValue("Rank", StringComparison.OrdinalIgnoreCase) != null)
                return o.ToObject<FinalScore>();
            return o.ToObject<MarkScore>();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

namespace Wdsf.Api.Client.Models
{
    public class Competition
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class CompetitionDetail
    {
        public int Id { get; set; }
        /// <summary>PreRegistering, Registering, RegistrationClosed, Processing, Closed.</summary>
        public string Status { get; set; }
    }

    public class Official
    {
        public int Id { get; set; }
        /// <summary>The person's name, then the adjudicator's letter as "(A)".</summary>
        public string Name { get; set; }
        public string Nationality { get; set; }
    }

    public class OfficialDetail
    {
        public int CompetitionId { get; set; }
        public int Min { get; set; }
        /// <summary>Adjudicator or Chairman.</summary>
        public string Task { get; set; }
        public string AdjudicatorChar { get; set; }
    }

    public class ParticipantCouple
    {
        public int Id { get; set; }
        public int StartNumber { get; set; }
        public string Couple { get; set; }
        public string Country { get; set; }
    }

    public class ParticipantCoupleDetail
    {
        public int CompetitionId { get; set; }
        public string CoupleId { get; set; }
        public int StartNumber { get; set; }
        /// <summary>Noshow, Withdrawn, Excused.</summary>
        public string Status { get; set; }
        public string Rank { get; set; }
        public IList<Round> Rounds { get; set; }

        public ParticipantCoupleDetail()
        {
            Rounds = new List<Round>();
        }
    }

    public class Round
    {
        public string Name { get; set; }
        public IList<Dance> Dances { get; set; }

        public Round()
        {
            Dances = new List<Dance>();
        }
    }

    public class Dance
    {
        public string Name { get; set; }
        public IList<Score> Scores { get; set; }

        public Dance()
        {
            Scores = new List<Score>();
        }
    }

    public class Score
    {
        public int OfficialId { get; set; }
    }

    /// <summary>A recall mark: the site adds one for each judge who marked the couple, so a new mark is set.</summary>
    public class MarkScore : Score
    {
        public bool IsSet { get; set; }

        public MarkScore()
        {
            IsSet = true;
        }
    }

    public class FinalScore : Score
    {
        public int Rank { get; set; }
    }

    public class Person
    {
        public int Min { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
    }

    public class PersonDetail
    {
        public int Min { get; set; }
        /// <summary>The given name(s); the surname apart.</summary>
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Country { get; set; }
        public string AgeGroup { get; set; }
        public List<License> Licenses { get; set; }

        public PersonDetail()
        {
            Licenses = new List<License>();
        }
    }

    public class License
    {
        /// <summary>yyyy-MM-dd.</summary>
        public string ExpiresOn { get; set; }
    }

    public class Couple
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
    }

    public class CoupleDetail
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public string Status { get; set; }
        public string Division { get; set; }
        public string AgeGroup { get; set; }
        public int ManMin { get; set; }
        public bool ManMinSpecified { get; set; }
        public int WomanMin { get; set; }
        public bool WomanMinSpecified { get; set; }
        public string UnknownManName { get; set; }
        public bool UnknownManNameSpecified { get; set; }
        public string UnknownWomanName { get; set; }
        public bool UnknownWomanNameSpecified { get; set; }
    }
}
