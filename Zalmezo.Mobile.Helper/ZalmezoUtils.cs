/*
 * Static helpers that copy users between the in-memory ZalmezoUser and the stored ZalmezoUsers,
 * give the database file path, and build form data for password and refresh-token requests.
 * GetHeaders and DateTimeToString both read the current user from the ZalmezoCallParameters
 * singleton. That user must be set before they can add an authorization header or return a
 * formatted string.
 */
using SQLite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;

namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoUtils
    {
        /// <summary>
        /// Null input gives null; otherwise all eleven properties are copied one by one into a new
        /// object.
        /// </summary>
        public static ZalmezoUser GetZalmezoUser(ZalmezoUsers user)
        {
            ZalmezoUser zalmezoUser = null;
            if (user != null)
            {
                zalmezoUser = new ZalmezoUser();
                zalmezoUser.Id = user.Id;
                zalmezoUser.Kbs_Guid = user.Kbs_Guid;
                zalmezoUser.Cod_Utente = user.Cod_Utente;
                zalmezoUser.Email = user.Email;
                zalmezoUser.Nominativo = user.Nominativo;
                zalmezoUser.CodiceLingua = user.CodiceLingua;
                zalmezoUser.FormatoData = user.FormatoData;
                zalmezoUser.FormatoOra = user.FormatoOra;
                zalmezoUser.Token = user.Token;
                zalmezoUser.TokenType = user.TokenType;
                zalmezoUser.RefreshToken = user.RefreshToken;
            }
            return zalmezoUser;
        }

        /// <summary>
        /// Mirror of GetZalmezoUser, including Id, so the result carries the same record id as the
        /// in-memory user.
        /// </summary>
        public static ZalmezoUsers GetDatabaseUser(ZalmezoUser user)
        {
            ZalmezoUsers zalmezoUsers = null;
            if (user != null)
            {
                zalmezoUsers = new ZalmezoUsers();
                zalmezoUsers.Id = user.Id;
                zalmezoUsers.Kbs_Guid = user.Kbs_Guid;
                zalmezoUsers.Cod_Utente = user.Cod_Utente;
                zalmezoUsers.Email = user.Email;
                zalmezoUsers.Nominativo = user.Nominativo;
                zalmezoUsers.CodiceLingua = user.CodiceLingua;
                zalmezoUsers.FormatoData = user.FormatoData;
                zalmezoUsers.FormatoOra = user.FormatoOra;
                zalmezoUsers.Token = user.Token;
                zalmezoUsers.TokenType = user.TokenType;
                zalmezoUsers.RefreshToken = user.RefreshToken;
            }
            return zalmezoUsers;
        }

        public static string GetDatabasePath()
        {
            // The database file sits in the local application data folder under the name held in
            // ZalmezoConsts.ZalmezoDatabaseName.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ZalmezoConsts.ZalmezoDatabaseName);
        }

        public static string GetTypeName(Type type)
        {
            // Concatenating a null Namespace yields an empty string, so a type outside any
            // namespace gives ".Name"; nested types lose their outer type name.
            return type.Namespace + "." + type.Name;
        }

        /// <summary>
        /// When called with no argument, the caller's member name is filled in, so a call inside
        /// LoginAsync returns "LoginAsync".
        /// </summary>
        public static string GetActualAsyncMethodName([CallerMemberName] string name = null) 
        {
            return name;
        }

        public static Dictionary<string, string> BuildAuthenticationRequestData(string username, string password)
        {
            Dictionary<string, string> dictionary = null;
            // Returns null unless both values are non-blank; the keys match the OAuth 2.0 password
            // grant form fields.
            if(!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                dictionary = new Dictionary<string, string>();
                dictionary.Add("grant_type", "password");
                dictionary.Add("username", username);
                dictionary.Add("password", password);
            }
            return dictionary;
        }

        public static Dictionary<string, string> BuildRefreshTokenRequestData(Guid? refreshToken)
        {
            Dictionary<string, string> dictionary = null;
            if (refreshToken != null)
            {
                dictionary = new Dictionary<string, string>();
                dictionary.Add("grant_type", "refresh_token");
                // ToString on the nullable Guid gives the hyphenated 36-character form of its
                // value.
                dictionary.Add("refresh_token", refreshToken.ToString());
            }
            return dictionary;
        }

        public static Dictionary<string, string> GetHeaders(int? versionClient)
        {
            // Always returns a dictionary, which stays empty when there is no usable token and no
            // version.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            ZalmezoCallParameters callParameters = ZalmezoCallParameters.GetInstance();
            if(callParameters.User != null && !string.IsNullOrWhiteSpace(callParameters.User.Token) && !string.IsNullOrWhiteSpace(callParameters.User.TokenType))
            {
                // Added only when TokenType and Token are both non-blank, giving for example
                // "Bearer abc123".
                dictionary.Add("authorization", callParameters.User.TokenType + " " + callParameters.User.Token);
            }
            if(versionClient != null)
            {
                dictionary.Add("versionClient", versionClient.Value.ToString());
            }
            return dictionary;
        }

        /// <summary>
        /// Returns null when no user is in ZalmezoCallParameters or formatting throws; callers must
        /// handle null.
        /// </summary>
        public static string DateTimeToString(DateTime dateTime)
        {
            string dateTimeString = null;
            try
            {
                ZalmezoUser user = ZalmezoCallParameters.GetInstance().User;
                if(user != null)
                {
                    // Day-first, 24-hour defaults. A non-blank FormatoData decides the date order
                    // on its own, so FormatoData "ITA" with CodiceLingua "ENG" keeps dd/MM/yyyy.
                    // FormatoOra decides the time format in the same way.
                    string dateFormat = "dd/MM/yyyy";
                    string timeFormat = "HH:mm:ss";
                    if (!string.IsNullOrWhiteSpace(user.FormatoData))
                    {
                        if (user.FormatoData.Contains("ENG"))
                        {
                            dateFormat = "MM/dd/yyyy";
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(user.CodiceLingua) && user.CodiceLingua.Contains("ENG"))
                    {
                        dateFormat = "MM/dd/yyyy";
                    }
                    if (!string.IsNullOrWhiteSpace(user.FormatoOra))
                    {
                        if (user.FormatoOra.Contains("ENG"))
                        {
                            // Switches to a 12-hour clock with an AM/PM designator, so 14:05:09
                            // becomes 02:05:09 PM under an English culture.
                            timeFormat = "hh:mm:ss tt";
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(user.CodiceLingua) && user.CodiceLingua.Contains("ENG"))
                    {
                        timeFormat = "hh:mm:ss tt";
                    }
                    string formats = dateFormat + " " + timeFormat;
                    // "/" and ":" are culture placeholders, so the separators and the AM/PM text
                    // come from the current culture.
                    dateTimeString = dateTime.ToString(formats);
                }
            }
            catch (Exception ex)
            {
                // Any exception during formatting gives null instead of propagating to the caller.
                dateTimeString = null;
            }
            return dateTimeString;
        }
    }
}
