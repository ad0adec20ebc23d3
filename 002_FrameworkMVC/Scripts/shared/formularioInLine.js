// formularioInLine: formulário Inline (TipoFormulario 3): os registros são editados na própria grid e gravados juntos
// (SaveFormularioInline, cada linha com status insert / update / delete)
$.extend(TFormulario.prototype, {
    IniciarInline: function () {
        var self = this, grid = this.Botao('jqxgrid');
        this.removidos = [];
        this.Botao('BtnNovo').off('click').click(function () { self.registros.push({ status: 'insert' }); self.Atualizar(); });
        this.Botao('BtnExcluir').off('click').show().click(function () {
            var celula = grid.jqxGrid('getselectedcell');
            if (!celula) return;
            var registro = self.registros.splice(celula.rowindex, 1)[0];
            if (registro.status !== 'insert') { registro.status = 'delete'; self.removidos.push(registro); }
            self.Atualizar();
        });
        this.Botao('BtnGravar').off('click').click(function () { self.GravarInline(); });
        grid.on('cellvaluechanged', function (e) {
            var registro = self.registros[e.args.rowindex];
            registro[e.args.datafield] = e.args.newvalue;
            if (registro.status !== 'insert') registro.status = 'update';
        });
        $('#' + this.id + '_pesquisa').show();
        $('#' + this.id + '_cadastro').show().children(':not(.fwBotoes)').hide();
        this.CarregarInline();
    },

    CarregarInline: function () {
        var self = this;
        this.Post('GetRegistrosFormulario', { formularioId: this.id, listaParametros: [], filtros: [], limit: -1 }, function (data) {
            self.registros = utilsFormulario.FormatarRegistros($.parseJSON(data));
            self.removidos = [];
            self.Atualizar();
        });
    },

    GravarInline: function () {
        var self = this, linhas = $.grep(this.registros.concat(this.removidos), function (r) { return r.status; });
        var vazio = $.grep(linhas, function (r) {
            return r.status !== 'delete' && utilsFormulario.CampoRequeridoVazio(self.Campos(), function (c) { return c.ApenasLeitura ? 'x' : r[c.CampoTabela]; });
        });
        if (vazio.length > 0) return utils.ShowMessage('Preencha os campos obrigatórios de todas as linhas.', 'Atenção');
        $.ajax({ url: utils.UrlSistema() + this.Url('SaveFormularioInline'), type: 'POST', error: utils.TratarErro,
            data: { idFormulario: this.id, parametro: JSON.stringify(linhas) },
            success: function (confirmacao) { utils.ShowMessage(utilsFormulario.MensagemConfirmacao(confirmacao), 'Gravado'); self.CarregarInline(); } });
    }
});
