/*
 * Flattens a Resource entity into a ResourceDto holding its id, its form's id and its
 * configuration items, through a static factory on the nested class.
 */
using System.Collections.Generic;
using FrameworkMVC.Classes;

namespace FrameworkMVC.Models
{
    public class ResourceModel
    {
        public class ResourceDto
        {
            public int IdResource {set; get; }
            public string IdFormulario { set; get; }
            public List<ItemConfiguracao> ListaConfiguracao { set; get; }

            public ResourceDto()
            {
                ListaConfiguracao = new List<ItemConfiguracao>();
            }

            /// <summary>
            /// Needs a non-null resource and Formulario; the empty list made by the constructor is
            /// replaced by whatever the entity's list holds.
            /// </summary>
            public static ResourceDto GetDto(Resource resource)
            {
                var retorno = new ResourceDto()
                    {
                        IdResource = resource.IdResource,
                        IdFormulario = resource.Formulario.Id,
                        ListaConfiguracao = resource.ListaConfiguracao
                    };

                return retorno;
            }
        }
    }
}
