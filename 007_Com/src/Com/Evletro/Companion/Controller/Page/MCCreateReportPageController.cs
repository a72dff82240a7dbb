/*
 * A page controller whose Pause, Resume and TearDown overrides have empty bodies, so it adds no
 * behaviour of its own to what PageController provides.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Evletro.Companion.Util;
using Com.Evletro.Common.Efa.Http;

namespace Com.Evletro.Companion.Controller.Page
{
    public class MCCreateReportPageController : PageController
    {
       

        // Methods
        //=================================================================================================


        public override void Pause()
        {

        }

        public override void Resume()
        {
        }

        public override void TearDown()
        {
        }
    }
}
