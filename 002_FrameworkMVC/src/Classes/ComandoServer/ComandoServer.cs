/*
 * Models a server command identified by its group and command name, with a nested parameter type
 * tied to its owning command. Both command constructors start with an empty parameter list, so
 * parameters can be added straight away. Equals and GetHashCode compare by these identifying
 * strings rather than by reference, so instances work as keys in dictionaries and sets.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FrameworkMVC.Classes.ComandoServer
{
    /// <summary>
    /// Registers ComandoServer with XmlSerializer so the type is recognised during XML
    /// serialization.
    /// </summary>
    [XmlInclude(typeof(ComandoServer))]
    public class ComandoServer : ComandoBase
    {
        public virtual string GrupoComando { get; set; }

        public ComandoServer()
        {
            this.ListaParametros = new List<ComandoBase.ParametroBase>();
        }

        /// <summary>
        /// This constructor initialises ListaParametros, like the parameterless one.
        /// </summary>
        public ComandoServer(string grupoComando, string nomeComando)
        {
            this.ListaParametros = new List<ComandoBase.ParametroBase>();
            this.GrupoComando = grupoComando;
            this.NomeComando = nomeComando;
        }

        /// <summary>
        /// Two commands are equal when group and name match as strings; the parameter list plays no
        /// part, so commands with different parameters can still compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            else if (ReferenceEquals(this, obj)) return true;
            else
            {
                var item = obj as ComandoServer;
                if (item == null) return false;
                else if (item.GrupoComando == this.GrupoComando && item.NomeComando == this.NomeComando) return true;
                else return false;
            }
        }

        public override int GetHashCode()
        {
            int hash = 13;
            // GrupoComando and NomeComando must be set before hashing, since a null value throws
            // here; with hashes g and n the result is (13*7 + g)*7 + n = 637 + 7g + n.
            hash = hash * 7 + this.GrupoComando.GetHashCode();
            hash = hash * 7 + this.NomeComando.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Parameter keyed by its owning command together with its own name.
        /// </summary>
        public class ParametroComando : ComandoBase.ParametroBase
        {
            public virtual ComandoServer ComandoServer { get; set; }

            public ParametroComando()
            { }

            public ParametroComando(ComandoServer comandoServer, string nomeParametro)
            {
                this.ComandoServer = comandoServer;
                this.NomeParametro = nomeParametro;
            }

            /// <summary>
            /// Equality needs the owning group, the command name and the parameter name to match;
            /// both instances must have their command references set, or reading them throws.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                else if (ReferenceEquals(this, obj)) return true;
                else
                {
                    var item = obj as ComandoServer.ParametroComando;
                    if (item == null) return false;
                    else if (item.ComandoServer.GrupoComando == this.ComandoServer.GrupoComando && item.ComandoBase.NomeComando == this.ComandoBase.NomeComando && item.NomeParametro == this.NomeParametro) return true;
                    else return false;
                }
            }

            public override int GetHashCode()
            {
                int hash = 13;
                // A null command or name contributes 0, so hashing never throws on missing keys.
                hash = hash * 7 + (this.ComandoBase != null ? this.ComandoBase.GetHashCode() : 0);
                hash = hash * 7 + (this.NomeParametro != null ? this.NomeParametro.GetHashCode() : 0);
                return hash;
            }
        }
    }
}
