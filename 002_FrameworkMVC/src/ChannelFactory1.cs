using System;
using System.ServiceModel;


[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://IxviniaNFe.WebServices/IxviniaServicoNFe", ConfigurationName="IxviniaServicoDPEC")]
public interface IxviniaServicoDPEC {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoDPEC/ExibirUpload", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoDPEC/ExibirUploadResponse")]
    System.IO.Stream ExibirUpload();

    [System.ServiceModel.OperationContractAttribute(Action="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoDPEC/Upload", ReplyAction="http://IxviniaNFe.WebServices/IxviniaServicoNFe/IxviniaServicoDPEC/UploadResponse")]
    System.IO.Stream Upload(System.IO.Stream input);
}

public enum EnumTipo {
    NFe = 0,
    NFSe = 1,
}
