// utilsFormulario: funções dos formulários (valores dos campos, datas e números no formato pt-BR, campos requeridos)
var utilsFormulario = {
    // data que o servidor manda em JSON ("/Date(ms)/") como dd/MM/yyyy (com a hora, quando houver)
    FormatarValor: function (valor) {
        var m = typeof valor === 'string' ? /^\/Date\((-?\d+)\)\/$/.exec(valor) : null;
        if (!m) return valor;
        var d = new Date(parseInt(m[1], 10)), dois = function (n) { return (n < 10 ? '0' : '') + n; };
        var data = dois(d.getDate()) + '/' + dois(d.getMonth() + 1) + '/' + d.getFullYear();
        return d.getHours() || d.getMinutes() || d.getSeconds() ? data + ' ' + dois(d.getHours()) + ':' + dois(d.getMinutes()) + ':' + dois(d.getSeconds()) : data;
    },

    FormatarRegistros: function (registros) {
        $.each(registros || [], function (i, registro) {
            $.each(registro, function (chave, valor) { registro[chave] = utilsFormulario.FormatarValor(valor); });
        });
        return registros || [];
    },

    // valor de uma coluna do registro sem diferenciar maiúsculas
    ValorRegistro: function (registro, coluna) {
        if (!registro) return null;
        if (registro[coluna] !== undefined) return registro[coluna];
        for (var chave in registro)
            if (chave.toLowerCase() === coluna.toLowerCase()) return registro[chave];
        return null;
    },

    // o primeiro campo requerido vazio (ListaCampos do FormularioDto) ou null
    CampoRequeridoVazio: function (campos, fcnValor) {
        for (var i = 0; i < campos.length; i++) {
            var valor = fcnValor(campos[i]);
            if (campos[i].Requerido && campos[i].Visivel && (valor === null || valor === undefined || $.trim(String(valor)) === ''))
                return campos[i];
        }
        return null;
    },

    // mensagens do servidor ao gravar (ConfirmResult): a mensagem e as das triggers
    MensagemConfirmacao: function (confirmacao) {
        var mensagens = [confirmacao.Mensagem];
        $.each(confirmacao.TriggerResultado || [], function (i, trigger) { mensagens = mensagens.concat(trigger.Mensagens || []); });
        return $.grep(mensagens, function (m, i) { return m && $.inArray(m, mensagens) === i; }).join('<br/>');
    }
};
