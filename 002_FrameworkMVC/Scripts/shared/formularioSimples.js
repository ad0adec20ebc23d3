// formularioSimples: formulário de pesquisa (TipoFormulario 1): só a grid; Selecionar devolve o registro escolhido
// a quem abriu a página (window.parent.fwRegistroSelecionado, quando existir)
$.extend(TFormulario.prototype, {
    Selecionar: function () {
        var indice = this.Botao('jqxgrid').jqxGrid('getselectedrowindex');
        if (indice < 0) return utils.ShowMessage('Selecione um registro.', 'Atenção');
        var registro = this.LinhaGrid(indice);
        if (window.parent && window.parent.fwRegistroSelecionado) window.parent.fwRegistroSelecionado(this.id, registro);
        return registro;
    }
});
