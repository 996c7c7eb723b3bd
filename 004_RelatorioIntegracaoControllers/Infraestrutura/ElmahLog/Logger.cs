// Three controllers write ElmahLog.Logger.Error under `using Infraestrutura;` or with no using at all.
global using ElmahLog = Infraestrutura.ElmahLog;
using System;
using System.IO;
using System.Web.Hosting;

namespace Infraestrutura.ElmahLog
{
    public static class Logger
    {
        private static readonly object trava = new object();

        // Appends the exception to the application's error log, App_Data/errors.log.
        public static void Error(Exception exception)
        {
            var pasta = HostingEnvironment.MapPath("~/App_Data") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            lock (trava)
            {
                Directory.CreateDirectory(pasta);
                File.AppendAllText(Path.Combine(pasta, "errors.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + exception + Environment.NewLine);
            }
        }
    }
}
