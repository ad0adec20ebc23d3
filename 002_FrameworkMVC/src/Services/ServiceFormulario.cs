/*
 * Prepares form definitions for rendering and imports objects described in XML.
 * ObterFormularioParaRenderizar adds any standard buttons and grid the form lacks, using the
 * cached HTML object types, and then builds its DTO. RegistraFormulario adds a hidden main grid
 * and, for list-rendered forms, a list whose columns come from the grid fields; it then fills
 * field values into the DTO and caches the form. ImportarObjeto deserializes an uploaded XML file
 * and reuses one serializer per target type.
 */
using System;
using System.Web;
using FrameworkMVC.Controllers;
using FrameworkMVC.Models;
using FrameworkMVC.Classes;
using FrameworkMVC.Classes.ObjetoHtml;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using FrameworkMVC.Code;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml;

namespace FrameworkMVC.Services
{
    public class ServiceFormulario
    {
        /// <summary>
        /// Tokens are matched exactly and case-sensitively. "DataServer" gives the server's local
        /// date, where "/" in the format becomes the current culture's date separator. "Usuario"
        /// and "Empresa" give the current id in invariant digits, or an empty string when none is
        /// set. Any other input, such as "10", comes back unchanged.
        /// </summary>
        public static string SetValorInicial(string valorInicial)
        {
            switch (valorInicial)
            {
                case "DataServer":
                    var dataAtual = DateTime.Now;
                    return dataAtual.ToString("dd/MM/yyyy");
                case "Usuario":
                    return ConfigurationApplication.UsuarioAtual?.IdUsuario.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                case "Empresa":
                    return ConfigurationApplication.EmpresaAtual?.IdEmpresa.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                default:
                    return valorInicial;
            }
        }

        /// <summary>
        /// Changes the form passed in: each of the seven standard objects it lacks is added with a
        /// fixed placement, and only then is the DTO built.
        /// </summary>
        public FormularioDto ObterFormularioParaRenderizar(Formulario formulario)
        {
            var objetos = ServiceCache.GetObjetosHtml();

            var objetosHtmlPadroesPreencher = new Dictionary<string, TipoObjetoHtml>
            {
                {
                    "Novo",
                    objetos.FirstOrDefault(x => x.TagHtml == "BtnNovo")
                },
                {
                    "Cancelar",
                    objetos.FirstOrDefault(x => x.TagHtml == "BtnCancelar")
                },
                {
                    "Gravar",
                    objetos.FirstOrDefault(x => x.TagHtml == "BtnGravar")
                },
                {
                    "Gravar e Duplicar",
                    objetos.FirstOrDefault(x => x.TagHtml == "BtnGravarDuplicar")
                },
                {
                    "Gravar e Novo",
                    objetos.FirstOrDefault(x => x.TagHtml == "BtnGravarNovo")
                },
                {
                    "Excluir",
                    objetos.FirstOrDefault(x => x.TagHtml == "BtnExcluir")
                },
                {
                    "jqxgrid",
                    objetos.FirstOrDefault(x => x.TagHtml == "jqxgrid")
                }
            };

            // This check runs before any change, so if the cache lacks even one of the seven
            // types, the method throws and leaves the form untouched.
            if (objetosHtmlPadroesPreencher.Values.Any(x => x == null))
            {
                throw new ArgumentException(
                    "Não foram localizados todos os TipoObjetoHtml html necessários para renderizar o Formulario. ServiceFormulario.ObterFormularioParaRenderizar - IdFormulario:" +
                    formulario.Id);
            }

            foreach (var tipoObjetoHtml in objetosHtmlPadroesPreencher)
            {
                // Presence is judged by type id. A form that already has its own BtnGravar, for
                // example, keeps that object's placement, and nothing is added for that type.
                if (!formulario.ObjetosHtml.Any(x => x.TipoObjetoHtml.Id == tipoObjetoHtml.Value.Id))
                {
                    // The dictionary key becomes the label, and the tag serves as both IdHtml and
                    // IdObjeto. The placement below is set on the object that AddObjetoHtml
                    // returns.
                    ObjetoHtml objetoHtml = formulario.AddObjetoHtml(new ObjetoHtml()
                    {
                        IdHtml = tipoObjetoHtml.Value.TagHtml,
                        IdObjeto = tipoObjetoHtml.Value.TagHtml,
                        TipoObjetoHtml = tipoObjetoHtml.Value,
                        Label = tipoObjetoHtml.Key,
                        Visivel = true,
                        LocalRender = Formulario.ELocalRender.naodefinido
                    });

                    // The footer buttons go in row 0 of the edit footer at columns 1 to 5, in the
                    // order Gravar, Gravar e Duplicar, Excluir, Cancelar, Gravar e Novo, with the
                    // duplicate and new variants hidden. Novo and the grid go to column 1 of the
                    // search footer and the search content respectively.
                    if (tipoObjetoHtml.Value.TagHtml == "BtnGravar")
                    {
                        objetoHtml.LocalRender = Formulario.ELocalRender.CadastroRodape;
                        objetoHtml.PosicaoLinha = 0;
                        objetoHtml.PosicaoColuna = 1;
                    }
                    else if (tipoObjetoHtml.Value.TagHtml == "BtnGravarDuplicar")
                    {
                        objetoHtml.Visivel = false;
                        objetoHtml.LocalRender = Formulario.ELocalRender.CadastroRodape;
                        objetoHtml.PosicaoLinha = 0;
                        objetoHtml.PosicaoColuna = 2;
                    }
                    else if (tipoObjetoHtml.Value.TagHtml == "BtnExcluir")
                    {
                        objetoHtml.LocalRender = Formulario.ELocalRender.CadastroRodape;
                        objetoHtml.PosicaoLinha = 0;
                        objetoHtml.PosicaoColuna = 3;
                    }
                    else if (tipoObjetoHtml.Value.TagHtml == "BtnCancelar")
                    {
                        objetoHtml.LocalRender = Formulario.ELocalRender.CadastroRodape;
                        objetoHtml.PosicaoLinha = 0;
                        objetoHtml.PosicaoColuna = 4;
                    }
                    else if (tipoObjetoHtml.Value.TagHtml == "BtnGravarNovo")
                    {
                        objetoHtml.Visivel = false;
                        objetoHtml.LocalRender = Formulario.ELocalRender.CadastroRodape;
                        objetoHtml.PosicaoLinha = 0;
                        objetoHtml.PosicaoColuna = 5;
                    }
                    else if (tipoObjetoHtml.Value.TagHtml == "BtnNovo")
                    {
                        objetoHtml.LocalRender = Formulario.ELocalRender.PesquisaRodape;
                        objetoHtml.PosicaoLinha = 0;
                        objetoHtml.PosicaoColuna = 1;
                    }
                    else if (tipoObjetoHtml.Value.TagHtml == "jqxgrid")
                    {
                        objetoHtml.LocalRender = Formulario.ELocalRender.PesquisaConteudo;
                        objetoHtml.PosicaoLinha = 0;
                        objetoHtml.PosicaoColuna = 1;
                        objetoHtml.TamanhoColuna = 100;
                    }
                }
            }

            // The DTO is built after the additions so that it includes them.
            var formularioDto = FormularioDto.GetDto(formulario);
            return formularioDto;
        }

        /// <summary>
        /// Holds one serializer per target type. The XmlSerializer constructor that takes an
        /// XmlRootAttribute generates a new serialization assembly on every call, so caching stops
        /// that growth; ConcurrentDictionary allows parallel requests.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> SerializadoresListaObjetos =
            new ConcurrentDictionary<Type, XmlSerializer>();

        /// <summary>
        /// The file's root element must be named ListaObjetos, whatever root name T declares; any
        /// other root makes Deserialize throw.
        /// </summary>
        public T ImportarObjeto<T>(HttpPostedFileBase file)
        {
            var stringXml = GetXmlObjeto(file);

            var serializer = SerializadoresListaObjetos.GetOrAdd(typeof(T),
                t => new XmlSerializer(t, new XmlRootAttribute("ListaObjetos")));
            var xmlReaderParaObjeto = XDocument.Parse(stringXml).CreateReader();

            var container = (T)serializer.Deserialize(xmlReaderParaObjeto);
            return container;
        }

        /// <summary>
        /// Loads the whole upload into memory and returns it as indented text; malformed XML throws
        /// from XDocument.Load.
        /// </summary>
        private string GetXmlObjeto(HttpPostedFileBase file)
        {
            var reader = XmlReader.Create(file.InputStream);
            var document = XDocument.Load(reader);

            var xml = document.ToString(SaveOptions.None);
            return xml;
        }

        public static FormularioDto RegistraFormulario(Formulario formulario, Dictionary<string, string> listaChave)
        {
            var formularioDadosGerais = new FwGridPrincipal();
            // The main grid is added hidden and ahead of any list row.
            formularioDadosGerais.Visivel = false;
            formulario.AddObjetoHtml(formularioDadosGerais);

            if (formulario.RenderizacaoDados == Formulario.EFormaRenderizacaoDados.Lista)
            {
                FwLista formularioGridDados = new FwLista("FwListaDados");
                // The title is shown only when enabled and non-empty; a helper text "abc" then
                // appears as "(abc)".
                if ((formulario.ExibirTituloLista) && (!string.IsNullOrEmpty(formulario.Titulo)))
                {
                    formularioGridDados.Titulo = formulario.Titulo;
                    if (!string.IsNullOrEmpty(formulario.Helper))
                        formularioGridDados.Helper = $"({formulario.Helper})";
                }

                formularioGridDados.LocalRender = Formulario.ELocalRender.PesquisaConteudo;
                // The edit link calls the client object named after the form id; a form "F1", for
                // example, gives F1.SelecionarLista('editar');.
                formularioGridDados.AddColuna(new FwLista.ColunaLista("Editar", "")
                {
                    Tipo = FwLista.ETipoColuna.link,
                    Imagem = "img/icones/edit.gif",
                    TextoLink = "",
                    ComandoJavascript = $"{formulario.Id}.SelecionarLista('editar');",
                    Tamanho = "5%"
                });

                // The delete column appears only if some form object has IdHtml "BtnExcluir", such
                // as one added by ObterFormularioParaRenderizar, which uses the tag as IdHtml.
                if ((formulario.ObjetosHtml.Any(x => x.IdHtml == "BtnExcluir")))
                    formularioGridDados.AddColuna(new FwLista.ColunaLista("Excluir", "")
                    {
                        Tipo = FwLista.ETipoColuna.link,
                        Imagem = "img/icones/delete.gif",
                        TextoLink = "",
                        ComandoJavascript = $"{formulario.Id}.SelecionarLista('excluir');",
                        Tamanho = "5%"
                    });

                // Only fields marked ExibeGrid are used, in GridPosicao order. OrderBy is stable,
                // so fields with equal positions keep their declared order.
                var camposLista =
                    formulario.CamposFormulario.Where(x => x.ExibeGrid).OrderBy(x => x.GridPosicao).ToList();

                foreach (var campoFormulario in camposLista)
                {
                    var alinhamento = FwLista.ETipoAlinhamento.Esquerda;
                    // Decimal fields align right, Boolean fields are centred, and every other type
                    // stays left.
                    switch (campoFormulario.Tipo)
                    {
                        case CampoFormulario.TipoBanco.Decimal:
                            alinhamento = FwLista.ETipoAlinhamento.Direita;
                            break;
                        case CampoFormulario.TipoBanco.Boolean:
                            alinhamento = FwLista.ETipoAlinhamento.Centralizado;
                            break;
                    }

                    formularioGridDados.AddColuna(new FwLista.ColunaLista(campoFormulario.CampoTabela,
                        campoFormulario.Label)
                    {
                        Tipo = FwLista.ETipoColuna.text,
                        TipoCampoBanco = campoFormulario.Tipo,
                        Tamanho =
                            campoFormulario.GridTamanho > 0 ? Convert.ToString(campoFormulario.GridTamanho) + "%" : string.Empty,
                        Alinhamento = alinhamento,
                        MascaraEspecifica = campoFormulario.MascaraEspecifica
                    });
                }

                formularioGridDados.LocalRender = Formulario.ELocalRender.PesquisaConteudo;
                formulario.AddLinha(new object[] {formularioGridDados});
            }

            var valoresCampos = new Dictionary<string, string>();
            // valoresCampos starts empty and is handed to SetCamposGeraisFormulario; whatever
            // entries it holds afterwards are copied into the DTO below.
            SetModelFormulario.SetCamposGeraisFormulario(formulario, valoresCampos);

            var formularioDto = FormularioDto.GetDto(formulario);

            foreach (var valorCampo in valoresCampos)
            {
                // Matching is by CampoTabela, and only the first matching field gets the value;
                // keys with no matching field are ignored.
                var campoFormularioDto = formularioDto.ListaCampos.FirstOrDefault(x => x.CampoTabela == valorCampo.Key);

                if (campoFormularioDto != null)
                    campoFormularioDto.Valor = valorCampo.Value;
            }

            // The form is cached before the parameter check runs, and the DTO returned is the same
            // instance that check received.
            ServiceCache.AddFormulario(formulario);
            FormulariosController.VerificaParametrosCampos(listaChave, formularioDto);

            return formularioDto;
        }
    }
}
