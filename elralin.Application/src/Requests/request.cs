/*
 * Declares an empty public class that holds no members.
 */
using Microsoft.AspNetCore.Http;

namespace elralin.Application.Requests
{
    public class request
    {

    }
}
