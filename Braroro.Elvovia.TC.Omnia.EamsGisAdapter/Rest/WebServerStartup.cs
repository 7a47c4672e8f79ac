/*
 * Sets up the request pipeline of GISProxy's web host as MVC routing alone, which needs endpoint
 * routing turned off.
 */
using Microsoft.AspNetCore.Builder;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Rest
{
    public class WebServerStartup
    {
        public void Configure(IApplicationBuilder app)
        {
            app.UseMvc();
        }
    }
}
