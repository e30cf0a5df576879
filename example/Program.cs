// Stand-in for SharePoint's page serving: runs Default.aspx, with the Quick Launch part on it, through
// System.Web, and serves the part's resources under the path that SharePoint gives them, on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace QuickLaunchExample
{
    // Stand-in for a SharePoint web part zone: renders the child controls of the parts in it,
    // since Mono's WebPart can't render its own frame.
    public class PartZone : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (Control part in Controls)
                foreach (Control child in part.Controls)
                    child.RenderControl(writer);
        }
    }

    public class PageHost : MarshalByRefObject
    {
        public string Render(string page)
        {
            StringWriter output = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", output));
            return output.ToString();
        }
    }

    public static class Program
    {
        const string ResourcePath = "/_wpresources/QuateTro/1.0.0.0__b53260305f33423e/QuateTro/QuickLaunch/resources/";

        public static void Main(string[] args)
        {
            string address = "http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8080") + "/";
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            PageHost host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", Path.Combine(bin, ".."));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Console.WriteLine("Quick Launch example at " + address);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                string file = Path.Combine(bin, "resources", Path.GetFileName(path));
                byte[] body;
                if (path == "/")
                {
                    body = Encoding.UTF8.GetBytes(host.Render("Default.aspx"));
                    context.Response.ContentType = "text/html; charset=utf-8";
                }
                else if (path.StartsWith(ResourcePath) && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                    context.Response.ContentType = path.EndsWith(".css") ? "text/css" : "image/jpeg";
                }
                else
                {
                    body = Encoding.UTF8.GetBytes("Not found");
                    context.Response.StatusCode = 404;
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
