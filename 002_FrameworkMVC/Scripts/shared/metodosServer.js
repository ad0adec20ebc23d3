// metodosServer: comandos do formulário executados no servidor (ComandoFormulario)
var metodosServer = {
    // executa o comando nomeComando do formulário com os parâmetros ["nome=valor", ...]; fcnRetorno recebe as linhas
    ExecutarComando: function (idFormulario, nomeComando, parametros, fcnRetorno) {
        utils.Ajax('ComandoFormulario/ExecutarSelect', { formulario: idFormulario, nomeComando: nomeComando, parametros: parametros || [] },
            function (data) { if (fcnRetorno) fcnRetorno(typeof data === 'string' ? $.parseJSON(data) : data); }, 'GET');
    }
};
