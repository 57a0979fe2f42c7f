/*
 * Copies the server's authentication reply into a ZalmezoUser field by field, and returns null
 * when given null, so callers can treat a missing reply as an error.
 */
using Zalmezo.Mobile.Helper;

namespace Zalmezo.Mobile.Authentication {
  public class ZalmezoAuthenticationUtils {
    public static ZalmezoUser GetZalmezoUser(ZalmezoAuthentication data) {
      ZalmezoUser result = null;
      if (data != null) {
        result = new ZalmezoUser();
        result.Id = data.id;
        result.Kbs_Guid = data.kbs_guid;
        result.Cod_Utente = data.username;
        result.Email = data.email;
        result.Nominativo = data.fullname;
        result.CodiceLingua = data.language;
        result.FormatoData = data.dateformat;
        result.FormatoOra = data.timeformat;
        // Both tokens are carried over, so the user holds what later refresh and logout calls
        // need.
        result.Token = data.access_token;
        result.TokenType = data.token_type;
        result.RefreshToken = data.refresh_token;
      }
      return result;
    }
  }
}
