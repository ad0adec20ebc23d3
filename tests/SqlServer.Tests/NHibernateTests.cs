/*
 * Maps Cliente by code with ModelMapper and builds a session factory with MsSql2008Dialect and
 * SqlClientDriver on the fixture's connection. One entity is saved in a committed transaction,
 * then read back both by Get and by a LINQ query. Reading happens in a second session, so Get has
 * to go to the database rather than return the object the first session already holds.
 */
using System;
using System.Linq;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Linq;
using NHibernate.Mapping.ByCode;
using Xunit;

namespace SqlServer.Tests
{
    /// <summary>
    /// Members are virtual because NHibernate proxies override them.
    /// </summary>
    public class Cliente
    {
        public virtual int Id { get; set; }
        public virtual string Nome { get; set; }
        public virtual decimal Limite { get; set; }
        public virtual bool Ativo { get; set; }
        public virtual DateTime Cadastro { get; set; }
    }

    // NHibernate with the dialect and driver the web framework configures (MsSql2008Dialect, SqlClientDriver).
    [Collection("StandIn")]
    public class NHibernateTests
    {
        private readonly StandInFixture fx;

        public NHibernateTests(StandInFixture fixture) { fx = fixture; }

        [Fact]
        public void SavesAndLoadsAnEntity()
        {
            // Creates the table only when missing, so rows from earlier runs remain. The LINQ
            // check therefore orders by Id descending to pick the newest Maria.
            fx.Executa("IF OBJECT_ID('dbo.Cliente') IS NULL CREATE TABLE Cliente (Id int IDENTITY(1,1) PRIMARY KEY, Nome nvarchar(100), " +
                       "Limite decimal(12,2), Ativo bit NOT NULL, Cadastro datetime)");
            var cfg = new Configuration();
            cfg.DataBaseIntegration(db =>
            {
                db.Dialect<MsSql2008Dialect>();
                db.Driver<SqlClientDriver>();
                db.ConnectionString = fx.ConnectionString;
            });
            var mapper = new ModelMapper();
            mapper.Class<Cliente>(m =>
            {
                // The identity generator lets the database assign Id on insert, and Save returns
                // that value.
                m.Id(x => x.Id, i => i.Generator(Generators.Identity));
                m.Property(x => x.Nome);
                m.Property(x => x.Limite);
                m.Property(x => x.Ativo);
                m.Property(x => x.Cadastro);
            });
            // Compiles mappings only for classes registered through mapper.Class, which here is
            // Cliente alone.
            cfg.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());
            using (var fabrica = cfg.BuildSessionFactory())
            {
                var novo = new Cliente { Nome = "Maria", Limite = 1500.75m, Ativo = true, Cadastro = new DateTime(2024, 1, 31, 8, 15, 0) };
                int id;
                using (var sessao = fabrica.OpenSession())
                using (var tr = sessao.BeginTransaction())
                {
                    id = (int)sessao.Save(novo);
                    tr.Commit();
                }
                using (var sessao = fabrica.OpenSession())
                {
                    var lido = sessao.Get<Cliente>(id);
                    Assert.Equal("Maria", lido.Nome);
                    Assert.Equal(1500.75m, lido.Limite);
                    Assert.True(lido.Ativo);
                    // The timestamp has whole minutes, so it round-trips exactly through a
                    // datetime column despite that type's limited fraction precision.
                    Assert.Equal(novo.Cadastro, lido.Cadastro);
                    // Checks that LINQ with a && b, string equality, ordering, projection and
                    // First translates and returns the id just saved.
                    Assert.Equal(id, sessao.Query<Cliente>().Where(c => c.Ativo && c.Nome == "Maria").OrderByDescending(c => c.Id).Select(c => c.Id).First());
                }
            }
        }
    }
}
