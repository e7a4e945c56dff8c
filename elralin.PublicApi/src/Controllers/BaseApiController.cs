/*
 * Holds no actions, only an api/ route prefix and API version 1.0.
 */
using Microsoft.AspNetCore.Mvc;

namespace elralin.PublicApi.Controllers
{
    [Route("api/")]
    [ApiVersion("1.0")]
    [ApiController]
    public class BaseApiController: ControllerBase
    {

    }
}
