/*
 * Model with a single string property, IdSessionPivotGrid, for the pivot grid partial view.
 */
using System.ComponentModel.DataAnnotations;
using FrameworkMVC.Classes;

namespace FrameworkMVC.Models
{
    public class PartialPivotGridViewer
    {
        #region Propriedades
        public string IdSessionPivotGrid {get;set;}

        #endregion
    }
}
