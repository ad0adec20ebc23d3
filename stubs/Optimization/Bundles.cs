// Stand-in for System.Web.Optimization: bundles are lists of files, rendered as one plain <script> or <link> tag per file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public interface IBundleTransform
    {
    }

    public class Bundle
    {
        readonly List<string> arquivos = new List<string>();

        public Bundle(string virtualPath)
        {
            Path = virtualPath;
        }

        internal string Path { get; private set; }
        /// <summary>
        /// Transforms added here are never run, and each file gets its own unminified tag, whereas
        /// System.Web.Optimization can render one combined, minified bundle URL when its
        /// optimizations are on.
        /// </summary>
        public IList<IBundleTransform> Transforms { get; } = new List<IBundleTransform>();

        public Bundle Include(params string[] virtualPaths)
        {
            arquivos.AddRange(virtualPaths);
            return this;
        }

        // "*" and "{version}" in a file name match the files on disk; a minified twin of a
        // matched file is left out, and so are files missing from disk.
        internal IEnumerable<string> Arquivos()
        {
            foreach (var caminho in arquivos)
            {
                int barra = caminho.LastIndexOf('/');
                string pasta = caminho.Substring(0, barra + 1), nome = caminho.Substring(barra + 1);
                string fisica = HostingEnvironment.MapPath(pasta);
                if (fisica == null) { yield return caminho; continue; }
                if (!Directory.Exists(fisica)) continue;
                var padrao = new Regex("^" + Regex.Escape(nome).Replace(@"\*", ".*").Replace(@"\{version}", @"\d+(?:\.\d+)*(?:-[a-z][0-9a-z]*)?") + "$", RegexOptions.IgnoreCase);
                var achados = Directory.GetFiles(fisica).Select(System.IO.Path.GetFileName).Where(f => padrao.IsMatch(f))
                    .Where(f => !f.EndsWith("-vsdoc.js") && !f.EndsWith(".intellisense.js")).OrderBy(f => f).ToList();
                foreach (var f in achados.Where(f => !Regex.IsMatch(f, @"\.min\.(js|css)$") || !achados.Contains(Regex.Replace(f, @"\.min\.(js|css)$", ".$1"))))
                    yield return pasta + f;
            }
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : List<Bundle>
    {
        internal IEnumerable<string> Arquivos(string caminho)
        {
            var bundle = this.LastOrDefault(b => string.Equals(b.Path, caminho, StringComparison.OrdinalIgnoreCase));
            return bundle != null ? bundle.Arquivos() : new[] { caminho };
        }
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();

        internal static IHtmlString Render(string[] caminhos, string modelo)
        {
            var html = new StringBuilder();
            foreach (var arquivo in caminhos.SelectMany(Bundles.Arquivos))
            {
                string url = arquivo.StartsWith("~/") && HttpRuntime.AppDomainAppVirtualPath != null ? VirtualPathUtility.ToAbsolute(arquivo) : arquivo.TrimStart('~');
                html.AppendLine(string.Format(modelo, HttpUtility.HtmlAttributeEncode(url)));
            }
            return new HtmlString(html.ToString());
        }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return BundleTable.Render(paths, "<script src=\"{0}\"></script>");
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return BundleTable.Render(paths, "<link href=\"{0}\" rel=\"stylesheet\"/>");
        }
    }
}
