/*
 * Checks the main and script windows without running WPF by reading their XAML files from the test
 * output folder and the page resources compiled into the RunScript assembly. One test confirms
 * that every simple StaticResource key is defined in MyTheme.xaml and that every literal Source
 * points at a compiled resource. The other confirms that each plain binding in MainWindow.xaml
 * names a ScriptModel property whose setter raises PropertyChanged with exactly that name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RunScript;
using Xunit;

namespace RunScript.Tests
{
    /// <summary>
    /// WPF cannot run here, so the windows are checked through their XAML and RunScript.exe's resources.
    /// </summary>
    public class JanelasTests
    {
        /// <summary>
        /// The file is resolved against the test run's base directory, so the XAML files must be
        /// copied to the output folder.
        /// </summary>
        private static string LerXaml(string nome)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nome));
        }

        [Fact]
        public void JanelasAbremComTemaEImagens()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // These are the x:Key values of the theme's top-level elements; an element without a
            // key gives null.
            var chavesTema = XDocument.Parse(LerXaml("MyTheme.xaml")).Root.Elements().Select(e => (string)e.Attribute(x + "Key"));
            var recursos = new HashSet<string>();
            // WPF compiles XAML pages into this manifest resource as lowercase paths ending in
            // .baml, and these paths are what the entry keys hold.
            using (var reader = new ResourceReader(typeof(ScriptModel).Assembly.GetManifestResourceStream("RunScript.g.resources")))
            {
                foreach (DictionaryEntry entrada in reader)
                    recursos.Add((string)entrada.Key);
            }

            foreach (string janela in new[] { "MainWindow.xaml", "ViewScript.xaml" })
            {
                string xaml = LerXaml(janela);
                // Only the plain form {StaticResource Key} with word characters is matched.
                foreach (Match m in Regex.Matches(xaml, @"\{StaticResource\s+(\w+)\}"))
                    Assert.Contains(m.Groups[1].Value, chavesTema);
                // Values containing a brace, such as bindings, are skipped.
                foreach (Match m in Regex.Matches(xaml, "Source=\"([^\"{]+)\""))
                {
                    // For example, "/RunScript;component/Themes\Dark.xaml" becomes
                    // "themes/dark.xaml" and is then looked up as "themes/dark.baml".
                    string nome = m.Groups[1].Value.Replace("/RunScript;component/", "").Replace('\\', '/').TrimStart('/').ToLowerInvariant();
                    Assert.Contains(nome.Replace(".xaml", ".baml"), recursos);
                }
            }
        }

        [Fact]
        public void BindingsDaJanelaPrincipalAtualizam()
        {
            var bindings = XDocument.Parse(LerXaml("MainWindow.xaml")).Descendants().Attributes().Where(a => a.Value.StartsWith("{Binding"));
            int verificados = 0;
            foreach (XAttribute binding in bindings)
            {
                // For example, "{Binding Status}" gives "Status". A binding with options would
                // keep them in the path, and the property lookup would fail.
                string caminho = binding.Value.Substring("{Binding".Length).TrimEnd('}').Trim();
                if (binding.Name.LocalName == "DisplayMemberBinding")
                {
                    // Columns bind to the rows: lvwErros shows ErroVM, lvwScripts the file names themselves.
                    Assert.True(caminho.Length == 0 || typeof(ErroVM).GetProperty(caminho) != null, caminho);
                    continue;
                }
                var propriedade = typeof(ScriptModel).GetProperty(caminho);
                Assert.NotNull(propriedade);
                // A fresh model for each binding keeps notifications from earlier bindings out of
                // this check.
                var model = new ScriptModel();
                var avisos = new List<string>();
                model.PropertyChanged += (s, e) => avisos.Add(e.PropertyName);
                // A string gets "x" because it has no parameterless constructor. Other types get a
                // newly created instance, so reference types need one.
                propriedade.SetValue(model, propriedade.PropertyType == typeof(string) ? "x" : Activator.CreateInstance(propriedade.PropertyType));
                Assert.Equal(new[] { caminho }, avisos);
                verificados++;
            }
            // Only the bindings checked against ScriptModel are counted; column bindings are not.
            Assert.Equal(6, verificados);
        }
    }
}
