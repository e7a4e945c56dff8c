/*
 * Carries a list of user IDs, a 2FA flag and a reason, unvalidated here.
 */
using System;
using System.Collections.Generic;

namespace elralin.Application.Requests.Profile
{
    public class Update2FaEnabledRequest
    {
        public List<Guid> UserIdList { get; set; }
        public bool Is2FaEnabled { get; set; }
        public string Reason { get; set; }
    }
}
