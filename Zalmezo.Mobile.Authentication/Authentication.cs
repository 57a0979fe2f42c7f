/*
 * Data shapes deserialized from the server's authentication reply and serialized as the logout
 * request body; refresh_token is a Guid in both, so a non-Guid token in the reply fails
 * deserialization.
 */
using System;

namespace Zalmezo.Mobile.Authentication {
  public class ZalmezoAuthentication {
    public string access_token { get; set; }
    public string token_type { get; set; }
    public Guid refresh_token { get; set; }
    public int id { get; set; }
    public Guid kbs_guid { get; set; }
    public string username { get; set; }
    public string fullname { get; set; }
    public string language { get; set; }
    public string dateformat { get; set; }
    public string timeformat { get; set; }
    public string email { get; set; }
  }

  public class ZalmezoLogout {
    public Guid refresh_token { get; set; }
  }
}
