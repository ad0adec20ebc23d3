// metodosServer: comandos do formulário executados no servidor (ComandoFormulario)
var metodosServer = {
    // executa o comando nomeComando do formulário com os parâmetros ["nome=valor", ...]; fcnRetorno recebe as linhas
    ExecutarComando: function (idFormulario, nomeComando, parametros, fcnRetorno) {
        utils.Ajax('ComandoFormulario/ExecutarSelect', { formulario: idFormulario, nomeComando: nomeComando, parametros: parametros || [] },
            function (data) { if (fcnRetorno) fcnRetorno(typeof data === 'string' ? $.parseJSON(data) : data); }, 'GET');
    },

    // etiquetas: as linhas do comando server grupoComando/nomeComando ficam sob a sessão (ComandoServer/SetComandosImpressao) e vão à
    // impressora pelo script do WebClientPrint (Relatorio/GetSriptImpressao: ComandoServer/ImpressaoEtiqueta); o script da página volta
    ImprimirEtiqueta: function (grupoComando, nomeComando, parametros, impressora) {
        utils.Ajax('ComandoServer/SetComandosImpressao', { grupoComando: grupoComando, nomeComando: nomeComando, parametros: parametros || [] }, function (sid) {
            $.get(utils.UrlSistema() + 'Relatorio/GetSriptImpressao', function (script) {
                var anterior = window.jsWebClientPrint;
                $('body').append(script);
                jsWebClientPrint.print('printerName=' + encodeURIComponent(impressora) + '&sid=' + sid);
                if (anterior) window.jsWebClientPrint = anterior;
            });
        }, 'GET');
    }
};
