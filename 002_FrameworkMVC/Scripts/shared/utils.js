// utils: funções comuns do framework usadas pelas páginas e pelo código que o servidor gera
// (endereço do sistema, chamadas ao servidor, mensagens e erros, formatação, menus da grid).
var utils = {
    // raiz do site ("/"), escrita pelo layout em window.urlSistema
    UrlSistema: function () {
        return window.urlSistema || '/';
    },

    // chamada ao servidor: acao relativa à raiz (ex.: 'Configuracao/GetUsuarioAtual'); erro tratado por utils.TratarErro
    Ajax: function (acao, dados, fcnSucesso, tipo, fcnErro) {
        return $.ajax({
            url: utils.UrlSistema() + acao,
            type: tipo || 'POST',
            data: dados,
            traditional: true,
            success: fcnSucesso,
            error: function (jqXHR) {
                if (fcnErro) fcnErro(utils.GetErro(jqXHR));
                else utils.TratarErro(jqXHR);
            }
        });
    },

    // o erro que o servidor devolve em JSON (ExceptionModel: Exception, Mensagem, ...)
    GetErro: function (jqXHR) {
        try {
            var erro = $.parseJSON(jqXHR.responseText);
            if (typeof erro === 'string') erro = $.parseJSON(erro);
            return erro;
        } catch (e) {
            return { Exception: 'Exception', Mensagem: jqXHR.statusText || 'Erro na comunicação com o servidor' };
        }
    },

    // sessão expirada volta ao login; os outros erros viram uma mensagem
    TratarErro: function (jqXHR) {
        var erro = utils.GetErro(jqXHR);
        if (erro.Exception === 'IxviniaWebSessionException')
            utils.ShowMessage(erro.Mensagem, 'Atenção', function () { window.top.location = utils.UrlSistema(); });
        else if (erro.Exception === 'IxviniaWebValidation')
            utils.ShowMessage(erro.Mensagem + '<br/>' + (erro.Detalhes || ''), 'Atenção');
        else
            utils.ShowMessage(erro.Mensagem, 'Atenção Erro !');
    },

    // mensagem em uma janela (jQuery UI dialog)
    ShowMessage: function (mensagem, titulo, fcnFechar) {
        $('#fwMensagem').remove();
        $('<div id="fwMensagem"></div>').attr('title', titulo || 'Atenção').html(mensagem).appendTo('body').dialog({
            modal: true,
            resizable: false,
            width: 420,
            buttons: [{ text: 'Fechar', click: function () { $(this).dialog('close'); } }],
            close: function () { $(this).remove(); if (fcnFechar) fcnFechar(); }
        });
    },

    format: {
        // máscara específica de coluna (EMascaraEspecifica): por ora o valor sem mudança
        formataMascaraEspecifica: function (mascara, valor) {
            return valor == null ? '' : valor;
        }
    },

    // botão da barra da grid que exporta os registros do formulário para Excel (Configuracao/ExportToExcel)
    GetMenuExportacaoGridFormulario: function (idFormulario, idGrid) {
        return $('<a href="#" class="fwExportarExcel">Excel</a>').click(function () {
            var form = window[idFormulario];
            utils.ExportarExcel(idFormulario, form && form.GetParametros ? form.GetParametros() : [], form && form.filtros ? form.filtros : []);
            return false;
        });
    },

    ExportarExcel: function (idFormulario, listaParametros, filtros) {
        window.location = utils.UrlSistema() + 'Configuracao/ExportToExcel?' + $.param({
            formularioId: idFormulario,
            listaParametros: JSON.stringify(listaParametros || []),
            filtros: JSON.stringify(filtros || []),
            pesquisaUnificada: false
        });
    },

    // configuração de colunas da grid: não há opções além das que a grid já oferece
    GetMenuConfiguracaoGridFormulario: function (idFormulario, idGrid, colunas) {
        return $('<span></span>');
    }
};

// textos e formatos pt-BR das grids jqWidgets
function getLocalization() {
    return {
        decimalseparator: ',', thousandsseparator: '.', currencysymbol: 'R$ ',
        pagergotopagestring: 'Ir para:', pagershowrowsstring: 'Linhas:', pagerrangestring: ' de ',
        pagerpreviousbuttonstring: 'anterior', pagernextbuttonstring: 'próxima',
        sortascendingstring: 'Ordem crescente', sortdescendingstring: 'Ordem decrescente', sortremovestring: 'Sem ordem',
        emptydatastring: 'Nenhum registro', loadtext: 'Carregando...', clearstring: 'Limpar', todaystring: 'Hoje',
        filterclearstring: 'Limpar', filterstring: 'Filtrar', filtershowrowstring: 'Mostrar linhas onde:',
        filterselectallstring: '(Todos)', filterchoosestring: 'Escolha:',
        calendar: {
            '/': '/', ':': ':', firstDay: 0,
            days: { names: ['Domingo', 'Segunda', 'Terça', 'Quarta', 'Quinta', 'Sexta', 'Sábado'], namesAbbr: ['Dom', 'Seg', 'Ter', 'Qua', 'Qui', 'Sex', 'Sáb'], namesShort: ['D', 'S', 'T', 'Q', 'Q', 'S', 'S'] },
            months: { names: ['Janeiro', 'Fevereiro', 'Março', 'Abril', 'Maio', 'Junho', 'Julho', 'Agosto', 'Setembro', 'Outubro', 'Novembro', 'Dezembro', ''], namesAbbr: ['Jan', 'Fev', 'Mar', 'Abr', 'Mai', 'Jun', 'Jul', 'Ago', 'Set', 'Out', 'Nov', 'Dez', ''] },
            AM: null, PM: null, patterns: { d: 'dd/MM/yyyy', D: 'dddd, d MMMM yyyy', t: 'HH:mm', T: 'HH:mm:ss', f: 'dd/MM/yyyy HH:mm', F: 'dd/MM/yyyy HH:mm:ss' }
        }
    };
}

// avisos curtos ($.sticky) que o código gerado pelo servidor usa
if (window.jQuery && !$.sticky)
    $.sticky = function (mensagem) { utils.ShowMessage(mensagem, 'Atenção'); };
