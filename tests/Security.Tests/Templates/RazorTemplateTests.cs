/*
 * Tests the Razor mail templates against a temporary folder. Each test instance writes a layout
 * and a Welcome template into a fresh folder, and a template service subclass points at that
 * folder with a fixed theme. One test renders Welcome into its layout in a separate application
 * domain and checks the subject and HTML body: the model's name is HTML-escaped in the body but
 * not in the subject. The other tests add a template whose code only warns, which must still
 * render, and one that does not compile, which must throw a compile exception naming the bad
 * member.
 */
using System;
using System.IO;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Text;
using Brarebex.Text;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.Templates
{
    /// <summary>The model of the test mail template.</summary>
    public sealed class WelcomeModel
    {
        public string Name { get; set; }
    }

    public class RazorTemplateTests : IDisposable
    {
        /// <summary>
        /// The theme values are fixed, and the rendering test expects the layout's style attribute
        /// to show TextColor, "#202020".
        /// </summary>
        private sealed class Theme : IThemeConfiguration
        {
            public string FontFamily => "Arial";
            public string FontSize => "10pt";
            public string TextColor => "#202020";
            public string SpotColor => "#1a73e8";
            public string BorderColor => "#cccccc";
            public string ContentBackgroundColor => "#ffffff";
            public string LogoBackgroundColor => "#eeeeee";
        }

        /// <summary>A template service over a folder, as the portal's is over App_Data/Templates.</summary>
        private sealed class FolderTemplateService : TemplateService
        {
            /// <summary>
            /// The diagnostics service is built over an empty configuration. Only TemplatePath and
            /// Theme are overridden.
            /// </summary>
            public FolderTemplateService(string path) : base(new DiagnosticsService(new DiagnosticsTestEnvironment(string.Empty).ConfigurationManager))
            {
                TemplatePath = path;
            }

            public override string TemplatePath { get; }

            protected override IThemeConfiguration Theme { get; } = new RazorTemplateTests.Theme();
        }

        /// <summary>
        /// xunit creates a new instance for each test, so each test gets its own folder, and a
        /// template added by one test is not seen by another.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly FolderTemplateService _Service;

        public RazorTemplateTests()
        {
            Directory.CreateDirectory(_Folder);
            _Service = new FolderTemplateService(_Folder);
            File.WriteAllText(Path.Combine(_Folder, "Layout.cshtml"),
                "@inherits Brarebex.EvdaDor.Text.InternalRazorTemplate<object>\n" +
                "<html><body style=\"color:@Theme.TextColor\"><h1>@ViewBag.Title</h1>@RenderBody()</body></html>");
            // Welcome names "Layout" as its layout, so its body is placed at Layout.cshtml's
            // RenderBody. It also sets the mail subject and the ViewBag title that the layout
            // prints.
            File.WriteAllText(Path.Combine(_Folder, "Welcome.cshtml"),
                "@inherits Brarebex.EvdaDor.Text.InternalRazorTemplate<Security.Tests.Templates.WelcomeModel>\n" +
                "@{\n" +
                "    Layout = \"Layout\";\n" +
                "    ContentType = Brarebex.Text.TemplateContentType.HTML;\n" +
                "    MailProperties.Subject = \"Welcome \" + Model.Name;\n" +
                "    ViewBag.Title = \"Hello\";\n" +
                "}\n" +
                "<p>Hello @Model.Name</p>");
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void MailTemplateIsCompiledAndRenderedIntoItsLayoutWithTheModel()
        {
            // The generator compiles against every assembly loaded in the process. Under Mono, once another test has
            // loaded System.Memory, mcs warns that System.Span is defined twice (in Mono's mscorlib and in System.Memory);
            // the template is rendered in an application domain of its own, where that warning does not come up.
            AppDomain domain = AppDomain.CreateDomain("Templates", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Only the folder path goes into the other domain and only strings come back. The
                // service, the model and the builder stay inside that domain.
                domain.SetData("folder", _Folder);
                domain.DoCallBack(RenderWelcomeMail);
                Assert.Equal("Welcome <Ann>", domain.GetData("subject"));
                // CRLF is normalized to LF, so the expected text holds whichever newline the
                // generator writes.
                Assert.Equal("<html><body style=\"color:#202020\"><h1>Hello</h1>\n<p>Hello &lt;Ann&gt;</p></body></html>", ((string)domain.GetData("html")).Replace("\r\n", "\n"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void RenderWelcomeMail()
        {
            var service = new FolderTemplateService((string)AppDomain.CurrentDomain.GetData("folder"));
            // CreateMailBuilder is given a resolver that turns a file name into a path inside the
            // template folder.
            MailBuilder builder = service.GetRazorTemplate("Welcome", new WelcomeModel { Name = "<Ann>" })
                                         .CreateMailBuilder(file => Path.Combine(service.TemplatePath, file));
            // Subject and HtmlBody are strings, so they can cross back to the test's domain
            // through SetData.
            AppDomain.CurrentDomain.SetData("subject", builder.Subject);
            AppDomain.CurrentDomain.SetData("html", builder.HtmlBody);
        }

        [Fact]
        public void TemplateWhoseCodeOnlyWarnsIsRendered()
        {
            // mcs warns CS0219 for the unused variable; the code has no error.
            File.WriteAllText(Path.Combine(_Folder, "Unused.cshtml"),
                "@inherits Brarebex.EvdaDor.Text.InternalRazorTemplate<Security.Tests.Templates.WelcomeModel>\n@{ int unused = 1; }\n<p>Hello @Model.Name</p>");

            var output = new StringWriter();
            _Service.GetRazorTemplate("Unused", new WelcomeModel { Name = "Ann" }).Execute(output);
            Assert.Contains("<p>Hello Ann</p>", output.ToString());
        }

        [Fact]
        public void TemplateThatDoesNotCompileIsReportedWithItsErrors()
        {
            File.WriteAllText(Path.Combine(_Folder, "Broken.cshtml"),
                "@inherits Brarebex.EvdaDor.Text.InternalRazorTemplate<Security.Tests.Templates.WelcomeModel>\n<p>@Model.Surname</p>");

            // Execute is inside the lambda, so the assertion holds whether GetRazorTemplate or
            // Execute raises the compile exception.
            var exception = Assert.Throws<TemplateCompileException>(() => _Service.GetRazorTemplate("Broken", new WelcomeModel()).Execute(new StringWriter()));
            Assert.Contains("Surname", exception.Message);
        }
    }
}
