/*
 * Tells NHibernate how the company, user, connection and menu entities map onto their fw tables.
 * Column names come from the property names unless Column names them. All four entities are loaded
 * eagerly and keep ids set by the application, and a menu also loads its parent and its children.
 */
using System.Collections.Generic;
using FluentNHibernate;
using FluentNHibernate.Mapping;
using FrameworkMVC.Classes;

namespace FrameworkMVC.Mapeamentos
{
    /// <summary>
    /// Mapeamentos (FluentNHibernate) das entidades de acesso do banco do framework: empresa, usuário, conexão e menu.
    /// NHibernateHelper adiciona todos os mapeamentos deste assembly. As entidades ficam na sessão do usuário, por isso
    /// nada é carregado sob demanda (lazy).
    /// </summary>
    public class EmpresaMap : ClassMap<Empresa>
    {
        public EmpresaMap()
        {
            Table("fwEmpresa");
            Not.LazyLoad();
            // Assigned means NHibernate never generates IdEmpresa, so it must be set before
            // saving.
            Id(x => x.IdEmpresa).Column("IdEmpresa").GeneratedBy.Assigned();
            Map(x => x.Nome);
            Map(x => x.Titulo);
            Map(x => x.ChaveIdentificacao);
            Map(x => x.FlagAtiva);
        }
    }

    public class UsuarioMap : ClassMap<Usuario>
    {
        public UsuarioMap()
        {
            Table("fwUsuario");
            Not.LazyLoad();
            Id(x => x.IdUsuario).Column("IdUsuario").GeneratedBy.Assigned();
            Map(x => x.Nome);
            Map(x => x.Apelido);
            Map(x => x.Senha);
            Map(x => x.FlagAdministrador);
            Map(x => x.SessaoUsuario);
            Map(x => x.Email);
            Map(x => x.ServidorEmail);
            Map(x => x.AutentUsuario);
            Map(x => x.AutentSenha);
            Map(x => x.PortaEmail);
            Map(x => x.FlagCriptografiaSSL);
            Map(x => x.FlagConfirmacaoLeitura);
            Map(x => x.FlagReceberCopiaEmail);
        }
    }

    public class ConexaoBancoMap : ClassMap<ConexaoBanco>
    {
        public ConexaoBancoMap()
        {
            Table("fwConexaoBanco");
            Not.LazyLoad();
            Id(x => x.Id).Column("IdConexao").GeneratedBy.Assigned();
            Map(x => x.Nome);
            Map(x => x.Servidor);
            Map(x => x.BancoDados);
            Map(x => x.Usuario);
            Map(x => x.Senha);
        }
    }

    public class MenuMap : ClassMap<Menu>
    {
        public MenuMap()
        {
            Table("fwMenu");
            Not.LazyLoad();
            Id(x => x.Id).Column("IdMenu").GeneratedBy.Assigned();
            Map(x => x.Nome);
            Map(x => x.Link);
            // The property name differs from the column, so FlagLinkExterno is named here.
            Map(x => x.EhLinkExterno).Column("FlagLinkExterno");
            Map(x => x.Ordem);
            Map(x => x.AcaoCrud).Column("FlagAcaoCrud");
            // Read-only here because MenuPai writes the same IdMenuPai column, and NHibernate
            // rejects a column mapped twice for insert or update.
            Map(x => x.IdMenuPai).Not.Insert().Not.Update();
            References(x => x.MenuPai).Column("IdMenuPai").Not.LazyLoad();
            // Reveal reaches the non-public ListaFilhos member. Inverse leaves each child's
            // MenuPai to write IdMenuPai, Cascade.All saves and deletes the children along with
            // the parent, and the children load sorted by Ordem.
            HasMany(Reveal.Member<Menu, IEnumerable<Menu>>("ListaFilhos")).KeyColumn("IdMenuPai").Inverse().Cascade.All().Not.LazyLoad().OrderBy("Ordem");
        }
    }
}
