namespace FrameworkMVC.Code
{
    using System;

    /// <summary>Indica os Controllers que não irão utilizar o login</summary>
    public class NaoUtilizarLogin : Attribute
    {
    }
}
