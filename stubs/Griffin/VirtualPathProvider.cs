// Stand-in for Griffin.MvcContrib.VirtualPathProvider: serves files (views) embedded in assemblies through a VirtualPathProvider.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Caching;
using System.Web.Hosting;

namespace Griffin.MvcContrib.VirtualPathProvider
{
    public interface IViewFileProvider
    {
        bool FileExists(string virtualPath);
        bool DirectoryExists(string virtualPath);
        VirtualFile GetFile(string virtualPath);
    }

    public interface IExternalViewFixer
    {
        Stream CorrectView(string virtualPath, Stream view);
    }

    // A view served from outside the site has no Views/web.config: its @model line becomes an
    // @inherits of WebViewPage, and a view with neither gets @inherits WebViewPage.
    public class ExternalViewFixer : IExternalViewFixer
    {
        public Stream CorrectView(string virtualPath, Stream view)
        {
            string texto;
            using (var leitor = new StreamReader(view)) texto = leitor.ReadToEnd();
            if (!virtualPath.EndsWith(".cshtml", StringComparison.OrdinalIgnoreCase) || Path.GetFileName(virtualPath).StartsWith("_ViewStart", StringComparison.OrdinalIgnoreCase)
                || Regex.IsMatch(texto, @"^\s*@inherits\s", RegexOptions.Multiline))
                return new MemoryStream(Encoding.UTF8.GetBytes(texto));
            var modelo = Regex.Match(texto, @"^[ \t]*@model[ \t]+(.+?)[ \t]*\r?$", RegexOptions.Multiline);
            texto = modelo.Success
                ? texto.Substring(0, modelo.Index) + "@inherits System.Web.Mvc.WebViewPage<" + modelo.Groups[1].Value + ">" + texto.Substring(modelo.Index + modelo.Length)
                : "@inherits System.Web.Mvc.WebViewPage" + Environment.NewLine + texto;
            return new MemoryStream(Encoding.UTF8.GetBytes(texto));
        }
    }

    public class NamespaceMapping
    {
        public NamespaceMapping(Assembly assembly, string folderNamespace)
        {
            Assembly = assembly;
            FolderNamespace = folderNamespace;
        }

        public Assembly Assembly { get; private set; }
        public string FolderNamespace { get; private set; }
    }

    // "~/Views/Home/Index.cshtml" is the resource "<namespace>.Views.Home.Index.cshtml" of a mapped assembly.
    public class EmbeddedViewFileProvider : IViewFileProvider
    {
        readonly string raiz;
        readonly IExternalViewFixer corretor;
        readonly List<NamespaceMapping> mapeamentos = new List<NamespaceMapping>();

        public EmbeddedViewFileProvider(string virtualRoot, IExternalViewFixer fixer)
        {
            raiz = virtualRoot.TrimEnd('/') + "/";
            corretor = fixer;
        }

        public void Add(NamespaceMapping mapping)
        {
            mapeamentos.Add(mapping);
        }

        string Relativo(string virtualPath)
        {
            if (virtualPath.StartsWith("~/")) return virtualPath.Substring(2);
            return virtualPath.StartsWith(raiz, StringComparison.OrdinalIgnoreCase) ? virtualPath.Substring(raiz.Length) : virtualPath.TrimStart('/');
        }

        IEnumerable<Tuple<Assembly, string>> Recursos()
        {
            return mapeamentos.SelectMany(m => m.Assembly.GetManifestResourceNames()
                .Where(n => n.StartsWith(m.FolderNamespace + ".", StringComparison.OrdinalIgnoreCase))
                .Select(n => Tuple.Create(m.Assembly, n.Substring(m.FolderNamespace.Length + 1))));
        }

        Tuple<Assembly, string> Localizar(string virtualPath)
        {
            string nome = Relativo(virtualPath).Replace('/', '.');
            var achado = Recursos().FirstOrDefault(r => string.Equals(r.Item2, nome, StringComparison.OrdinalIgnoreCase));
            return achado == null ? null : Tuple.Create(achado.Item1, mapeamentos.First(m => m.Assembly == achado.Item1).FolderNamespace + "." + achado.Item2);
        }

        public bool FileExists(string virtualPath)
        {
            return Localizar(virtualPath) != null;
        }

        public bool DirectoryExists(string virtualPath)
        {
            string prefixo = Relativo(virtualPath).Trim('/').Replace('/', '.') + ".";
            return Recursos().Any(r => r.Item2.StartsWith(prefixo, StringComparison.OrdinalIgnoreCase));
        }

        public VirtualFile GetFile(string virtualPath)
        {
            var recurso = Localizar(virtualPath);
            if (recurso == null) return null;
            Stream conteudo = recurso.Item1.GetManifestResourceStream(recurso.Item2);
            if (corretor != null) conteudo = corretor.CorrectView(virtualPath, conteudo);
            var memoria = new MemoryStream();
            conteudo.CopyTo(memoria);
            conteudo.Dispose();
            return new ArquivoEmbutido(virtualPath, memoria.ToArray());
        }

        class ArquivoEmbutido : VirtualFile
        {
            readonly byte[] conteudo;

            public ArquivoEmbutido(string virtualPath, byte[] conteudo) : base(virtualPath)
            {
                this.conteudo = conteudo;
            }

            public override Stream Open()
            {
                return new MemoryStream(conteudo, false);
            }
        }
    }

    // Files on disk win over embedded ones, so a site can override an embedded view.
    public class GriffinVirtualPathProvider : System.Web.Hosting.VirtualPathProvider
    {
        static readonly GriffinVirtualPathProvider atual = new GriffinVirtualPathProvider();
        readonly List<IViewFileProvider> provedores = new List<IViewFileProvider>();

        public static GriffinVirtualPathProvider Current { get { return atual; } }

        public void Add(IViewFileProvider provider)
        {
            provedores.Add(provider);
        }

        bool NoDisco(string virtualPath)
        {
            return Previous != null && Previous.FileExists(virtualPath);
        }

        IViewFileProvider Provedor(string virtualPath)
        {
            return NoDisco(virtualPath) ? null : provedores.FirstOrDefault(p => p.FileExists(virtualPath));
        }

        public override bool FileExists(string virtualPath)
        {
            return NoDisco(virtualPath) || provedores.Any(p => p.FileExists(virtualPath));
        }

        public override bool DirectoryExists(string virtualDir)
        {
            return (Previous != null && Previous.DirectoryExists(virtualDir)) || provedores.Any(p => p.DirectoryExists(virtualDir));
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            var provedor = Provedor(virtualPath);
            return provedor != null ? provedor.GetFile(virtualPath) : Previous != null ? Previous.GetFile(virtualPath) : null;
        }

        // Embedded files never change while the site runs, so they need no cache dependency.
        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            if (virtualPathDependencies.Cast<object>().Any(d => Provedor(d.ToString()) != null)) return null;
            return Previous != null ? Previous.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart) : null;
        }
    }
}
