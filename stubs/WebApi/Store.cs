// Stand-in for the company WebApi server: its data, kept in memory and loaded at start from
// data.json, with the sessions, devices, notification events and logs that the app sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Zalmezo.Mobile.Helper;
using static Zalmezo.Mobile.Helper.ZalmezoConsts;

namespace Zalmezo.WebApi
{
    public class User
    {
        public int id { get; set; }
        public Guid kbs_guid { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string fullname { get; set; }
        public string email { get; set; }
        public string language { get; set; }
        public string dateformat { get; set; }
        public string timeformat { get; set; }
    }

    public class Session
    {
        public User User { get; set; }
        public string AccessToken { get; set; }
        public Guid RefreshToken { get; set; }
        public DateTime Expires { get; set; }
        public bool Ended { get; set; }
    }

    public class NotificationEvent
    {
        public Guid id { get; set; }
        public Guid userId { get; set; }
        public DateTime? eventDate { get; set; }
        public string Kind { get; set; }
    }

    public class Store
    {
        private class Data
        {
            public List<User> users { get; set; }
            public List<ZalmezoAuthorizations> authorizations { get; set; }
        }

        private static readonly Regex ActionName = new Regex(@"^Action_(\d+)_(\d+)_(\d+)_");

        public List<User> Users { get; }
        public List<ZalmezoAuthorizations> Authorizations { get; }
        public List<Session> Sessions { get; } = new List<Session>();
        public Dictionary<Guid, User> Devices { get; } = new Dictionary<Guid, User>();
        public List<NotificationEvent> NotificationEvents { get; } = new List<NotificationEvent>();
        public List<ZalmezoLogs> Logs { get; } = new List<ZalmezoLogs>();
        public TimeSpan TokenLifetime { get; set; }

        public Store(string path, TimeSpan tokenLifetime)
        {
            Data data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));
            Users = data.users;
            Authorizations = data.authorizations;
            TokenLifetime = tokenLifetime;
        }

        public Session Open(User user)
        {
            Session session = new Session { User = user, AccessToken = Convert.ToHexString(Guid.NewGuid().ToByteArray()), RefreshToken = Guid.NewGuid(), Expires = DateTime.UtcNow + TokenLifetime };
            Sessions.Add(session);
            return session;
        }

        /// <summary>
        /// The session of a live access token, given as "&lt;token_type&gt; &lt;access_token&gt;".
        /// </summary>
        public Session Authorize(string header)
        {
            string[] parts = (header ?? "").Split(' ', 2);
            if (parts.Length != 2 || !parts[0].Equals("bearer", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return Sessions.FirstOrDefault(s => s.AccessToken == parts[1] && !s.Ended && s.Expires > DateTime.UtcNow);
        }

        public Session Live(Guid refreshToken) => Sessions.FirstOrDefault(s => s.RefreshToken == refreshToken && !s.Ended);

        /// <summary>
        /// The workflow's actions read from their names: action id, source state, target state.
        /// </summary>
        public static IEnumerable<(int Id, int Source, int Target)> WorkflowActions()
        {
            foreach (ZalmezoAuthorizationsWorkflowActions action in Enum.GetValues<ZalmezoAuthorizationsWorkflowActions>())
            {
                Match match = ActionName.Match(action.ToString());
                if (match.Success)
                {
                    yield return (int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
                }
            }
        }

        /// <summary>
        /// A copy of the request as the server answers it, with its state's name and its actions.
        /// </summary>
        public static ZalmezoAuthorizations Answer(ZalmezoAuthorizations record)
        {
            ZalmezoAuthorizations answer = JsonSerializer.Deserialize<ZalmezoAuthorizations>(JsonSerializer.Serialize(record));
            answer.ModStateIdDsc = Regex.Replace(((ZalmezoAuthorizationsWorkflowStates)record.ModStateId).ToString(), @"^State_\d+_", "");
            answer.Actions = WorkflowActions().Where(a => a.Source == record.ModStateId).Select(a => a.Id).ToList();
            return answer;
        }

        public ZalmezoAuthorizationsPage Page(ZalmezoFilterParameters parameters)
        {
            IEnumerable<ZalmezoAuthorizations> rows = Authorizations;
            foreach (KeyValuePair<string, ZalmezoFilter> filter in parameters.filters ?? new Dictionary<string, ZalmezoFilter>())
            {
                rows = rows.Where(r => Matches(Field(r, filter.Key), filter.Value)).ToList();
            }
            IOrderedEnumerable<ZalmezoAuthorizations> ordered = null;
            foreach (KeyValuePair<string, ZalmezoOrder> order in parameters.orders ?? new Dictionary<string, ZalmezoOrder>())
            {
                bool descending = string.Equals(order.Value?.ascDesc, ZalmezoOrder.Desc, StringComparison.OrdinalIgnoreCase);
                Func<ZalmezoAuthorizations, object> key = r => Field(r, order.Key);
                ordered = ordered == null
                    ? (descending ? rows.OrderByDescending(key) : rows.OrderBy(key))
                    : (descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            }
            List<ZalmezoAuthorizations> all = (ordered ?? rows).ToList();
            int itemsPerPage = parameters.itemsPerPage > 0 ? parameters.itemsPerPage : all.Count;
            int page = Math.Max(parameters.page, 1);
            return new ZalmezoAuthorizationsPage
            {
                CurrentPage = page,
                ItemsPerPage = itemsPerPage,
                TotalItems = all.Count,
                TotalPages = itemsPerPage == 0 ? 0 : (all.Count + itemsPerPage - 1) / itemsPerPage,
                Items = all.Skip((page - 1) * itemsPerPage).Take(itemsPerPage).Select(Answer).ToList()
            };
        }

        private static object Field(ZalmezoAuthorizations record, string name)
        {
            return (typeof(ZalmezoAuthorizations).GetProperty(name) ?? throw new ArgumentException("unknown field " + name)).GetValue(record);
        }

        private static bool Matches(object field, ZalmezoFilter filter)
        {
            string value = filter.value?.ToString() ?? "";
            string text = field?.ToString() ?? "";
            switch (filter.operatorCode)
            {
                case ZalmezoFilter.OperatorEquals:
                    return text.Equals(value, StringComparison.OrdinalIgnoreCase);
                case ZalmezoFilter.OperatorNotEquals:
                    return !text.Equals(value, StringComparison.OrdinalIgnoreCase);
                case ZalmezoFilter.OperatorLike:
                    return text.Contains(value, StringComparison.OrdinalIgnoreCase);
                default:
                    throw new ArgumentException("unknown operator " + filter.operatorCode);
            }
        }
    }
}
