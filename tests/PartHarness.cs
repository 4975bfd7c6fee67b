using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace wvSuite.Tests
{
    /// <summary>
    /// Runs a part's control as the host would, without its markup: each control field the code
    /// declares gets a control of its type, the request is the given URL with the given user
    /// signed in, and the licence field is set by the test itself (the licence always refuses).
    /// </summary>
    public sealed class PartHarness<T> where T : Control, new()
    {
        public T Part { get; }
        public Page Page { get; }
        public HttpContext Context { get; }

        static PartHarness()
        {
            // The test domain poses as an ASP.NET application rooted at the test output folder, as
            // the host's ApplicationHost would set it up, so System.Web reads its configuration.
            string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
            AppDomain.CurrentDomain.SetData(".appDomain", "*");
            AppDomain.CurrentDomain.SetData(".appPath", dir);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".hostingVirtualPath", "/");
            AppDomain.CurrentDomain.SetData(".hostingInstallDir", System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory());
        }

        public PartHarness(string signedInId, string url = "http://localhost/Part.aspx", bool postBack = false)
        {
            var uri = new Uri(url);
            Context = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest(uri.AbsolutePath.TrimStart('/'), uri.Query.TrimStart('?'), new StringWriter()));
            if (!string.IsNullOrEmpty(signedInId))
                Context.User = new GenericPrincipal(new GenericIdentity(signedInId), new string[0]);
            HttpContext.Current = Context;
            Page = new Page();
            SetPrivate(Page, typeof(Page), "_context", Context);
            SetPrivate(Page, typeof(Page), "_request", Context.Request);
            SetPrivate(Page, typeof(Page), "_response", Context.Response);
            SetPrivate(Page, typeof(Page), "_application", Activator.CreateInstance(typeof(HttpApplicationState), true));
            if (postBack) SetPrivate(Page, typeof(Page), "isPostBack", true);
            Part = new T();
            foreach (var f in Fields(typeof(T)).Where(f => typeof(Control).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract))
            {
                var c = (Control)Activator.CreateInstance(f.FieldType);
                c.ID = f.Name;
                f.SetValue(Part, c);
                Part.Controls.Add(c);
            }
            Page.Controls.Add(Part);
        }

        private static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(UserControl); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        private static void SetPrivate(object o, Type t, string name, object value)
        {
            t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(o, value);
        }

        /// <summary>Sets a field of the part, such as _isLicensed.</summary>
        public PartHarness<T> Set(string field, object value)
        {
            Fields(typeof(T)).First(f => f.Name == field).SetValue(Part, value);
            return this;
        }

        public TControl Control<TControl>(string field) where TControl : class =>
            (TControl)Fields(typeof(T)).First(f => f.Name == field).GetValue(Part);

        /// <summary>Calls a method of the part, such as OnLoad or an event handler.</summary>
        public object Call(string method, params object[] args)
        {
            for (Type t = typeof(T); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                if (m != null)
                {
                    try { return m.Invoke(Part, args); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                }
            }
            throw new MissingMethodException(typeof(T).Name, method);
        }

        public object Click(string handler) => Call(handler, Part, EventArgs.Empty);

        /// <summary>Where the response was redirected, or null.</summary>
        public string RedirectLocation => Context.Response.RedirectLocation;
    }
}
