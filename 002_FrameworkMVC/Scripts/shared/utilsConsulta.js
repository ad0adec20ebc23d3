// utilsConsulta: consultas simples (ConsultaSimples/Index: parâmetros e grid com paginação, ordem e filtro no servidor),
// a pesquisa de um campo (PesquisaSimples/Index: as linhas do SelectPesquisa) e os campos de pesquisa das páginas
// (PesquisaField abre a consulta do atributo rel, PesquisaSimplesField a pesquisa do campo), que abrem a busca numa janela.
// Tipo dos campos (CampoFormulario.TipoBanco): 0 Inteiro, 1 String, 2 Decimal, 3 DateTime, 8 Date.
function TConsulta(consulta, opcoes) {
    this.consulta = consulta;
    this.id = consulta.Id;
    this.opcoes = opcoes || {};
    this.filtros = [];
}

TConsulta.prototype = {
    Botao: function (nome) { return $('#' + this.id + '_' + nome); },

    Colunas: function () {
        return $.map($.grep(this.consulta.CamposGrid, function (c) { return c.Visivel; }).sort(function (a, b) { return a.PosicaoColuna - b.PosicaoColuna; }), function (c) {
            var coluna = { text: c.Label, datafield: c.CampoTabela, cellsalign: c.Tipo === 2 ? 'right' : 'left', cellsformat: c.Tipo === 2 ? 'd2' : '' };
            if (c.Tamanho > 0) coluna.width = c.Tamanho + '%';
            return coluna;
        });
    },

    // valores dos parâmetros da tela (ParametroConsultaDto): decimais sem o separador de milhar; vazio é null (sem valor)
    GetParametros: function () {
        var valor = function (id) {
            var el = $('#' + id), texto = el.length ? el.val() : $('#idIdParam' + id).val();
            return texto ? (el.hasClass('money') ? texto.replace(/\./g, '') : texto) : null;
        };
        return $.map(this.consulta.ListaParametros || [], function (p) {
            return { IdParametro: p.IdParametro, Valor1: valor(p.EhBetween ? p.IdParametro + 'Inicial' : p.IdParametro),
                Valor2: p.EhBetween ? valor(p.IdParametro + 'Final') : null, ValorCondicao: $('#Cond-' + p.IdParametro).val() || null };
        });
    },

    Iniciar: function () {
        var self = this, grid = this.Botao('jqxgrid');
        mascaras.Aplicar('#' + this.id + '_parametros');
        var source = { datatype: 'json', datafields: $.map(this.Colunas(), function (c) { return { name: c.datafield }; }),
            url: utils.UrlSistema() + 'ConsultaSimples/GetRegistrosConsultaGrid', sort: function () { grid.jqxGrid('updatebounddata', 'sort'); } };
        this.adapter = new $.jqx.dataAdapter(source, {
            loadServerData: function (dados, src, callback) {
                if (!self.carregar) return callback({ records: [], totalrecords: 0 });
                $.ajax({ url: utils.UrlSistema() + 'ConsultaSimples/GetRegistrosConsultaGrid', type: 'POST', error: utils.TratarErro,
                    data: { id: self.id, pagenum: dados.pagenum, pagesize: dados.pagesize, sortdatafield: dados.sortdatafield || '', sortorder: dados.sortorder || '',
                        pesquisaUnificada: false, parametros: JSON.stringify(self.GetParametros()), filtros: JSON.stringify(self.filtros) },
                    success: function (data) { callback({ records: data.rows, totalrecords: data.totalRows }); } });
            } });
        this.carregar = this.consulta.FlagCarregaGridAutomaticamente;
        grid.jqxGrid({ width: '100%', autoheight: true, source: this.adapter, theme: getTheme(), localization: getLocalization(),
            pageable: true, pagesize: 10, pagesizeoptions: ['10', '20', '50'], sortable: true, virtualmode: true,
            selectionmode: this.opcoes.selecaoMultipla ? 'multiplerows' : 'singlerow',
            rendergridrows: function () { return self.adapter.records; }, columns: this.Colunas() });
        grid.on('rowdoubleclick', function () { if (self.opcoes.iframe) self.Selecionar(); });
        this.CriarFiltro(grid);
        this.Botao('BtnPesquisar').click(function () { self.Atualizar(); });
        this.Botao('BtnSelecionar').click(function () { self.Selecionar(); });
    },

    // filtro acima da grid: campo, "Contenha" e o texto (FiltrosFormulario)
    CriarFiltro: function (grid) {
        var self = this, campo = $('<select id="' + this.id + '_filtroCampo"></select>');
        $.each(this.Colunas(), function (i, c) { campo.append($('<option></option>').val(c.datafield).text(c.text)); });
        var texto = $('<input type="text" id="' + this.id + '_filtroValor" />');
        var botao = $('<button type="button" id="' + this.id + '_BtnFiltrar">Filtrar</button>').click(function () {
            self.filtros = texto.val() ? [{ Campo: campo.val(), Operador: 'Contenha', Valor: texto.val() }] : [];
            self.Atualizar();
        });
        grid.before($('<div class="fwFiltro"></div>').append(campo, texto, botao));
    },

    Atualizar: function () {
        this.carregar = true;
        this.Botao('jqxgrid').jqxGrid('updatebounddata');
    },

    // o registro escolhido volta ao campo que abriu a consulta (código da chave e descrição)
    Selecionar: function () {
        var grid = this.Botao('jqxgrid'), indice = grid.jqxGrid('getselectedrowindex');
        if (indice < 0) return utils.ShowMessage('Selecione um registro.', 'Atenção');
        var registro = grid.jqxGrid('getrowdata', indice);
        var chave = this.consulta.CamposChave.length ? this.consulta.CamposChave[0].CampoConsulta.CampoTabela : null;
        var descricao = this.consulta.CampoDescricao ? this.consulta.CampoDescricao.CampoTabela : null;
        if (window.parent !== window && window.parent.utilsConsulta)
            window.parent.utilsConsulta.Selecionado(this.opcoes.idParam, chave ? registro[chave] : '', descricao ? registro[descricao] : '', registro);
        return registro;
    }
};

var utilsConsulta = {
    // janela com a página de busca num iframe
    AbrirJanela: function (url, titulo) {
        $('#fwJanelaPesquisa').remove();
        $('<div id="fwJanelaPesquisa"></div>').attr('title', titulo || 'Pesquisa')
            .append($('<iframe style="width: 100%; height: 100%; border: 0;"></iframe>').attr('src', utils.UrlSistema() + url))
            .appendTo('body').dialog({ modal: true, width: 760, height: 520, close: function () { $(this).remove(); } });
    },

    // chamado pela busca aberta por um campo: código e descrição nos elementos idIdParam/dscIdParam do campo
    Selecionado: function (idParam, codigo, descricao) {
        $(document.getElementById('idIdParam' + idParam)).val(codigo);
        $(document.getElementById('dscIdParam' + idParam)).val(descricao);
        $('#fwJanelaPesquisa').dialog('close');
    },

    // pesquisa de um campo (PesquisaSimples/Index): as linhas do SelectPesquisa; a primeira coluna é o código, a segunda a descrição
    PesquisaSimples: function (idCampo, idParam) {
        var grid = $('#pesquisaSimples_jqxgrid');
        utils.Ajax('PesquisaSimples/GetRegistroPesquisa', { idCampo: idCampo }, function (data) {
            var colunas = data.colunas, source = { datatype: 'json', localdata: $.parseJSON(data.resultado), datafields: $.map(colunas, function (c) { return { name: c }; }) };
            grid.jqxGrid({ width: '100%', autoheight: true, source: new $.jqx.dataAdapter(source), theme: getTheme(), localization: getLocalization(),
                pageable: true, sortable: true, filterable: true, showfilterrow: true, columns: $.map(colunas, function (c) { return { text: c, datafield: c }; }) });
            var selecionar = function () {
                var indice = grid.jqxGrid('getselectedrowindex');
                if (indice < 0) return utils.ShowMessage('Selecione um registro.', 'Atenção');
                var registro = grid.jqxGrid('getrowdata', indice);
                if (window.parent !== window && window.parent.utilsConsulta)
                    window.parent.utilsConsulta.Selecionado(idParam, registro[colunas[0]], registro[colunas[1]], registro);
            };
            grid.on('rowdoubleclick', selecionar);
            $('#pesquisaSimples_BtnSelecionar').click(selecionar);
        }, 'GET');
    }
};

// campos de pesquisa (div IdParam{id} com rel = consulta ou campo): o botão abre a busca, o código digitado traz a descrição
$(document).on('click', '.pesquisa .btnBusca, .pesquisasimples .btnBusca', function () {
    var div = $(this).closest('.pesquisa, .pesquisasimples'), idParam = div.attr('id').substring('IdParam'.length);
    utilsConsulta.AbrirJanela((div.hasClass('pesquisa') ? 'Consulta/' : 'Pesquisa/') + div.attr('rel') + '/' + encodeURIComponent(idParam) + '?modoIframe=true');
});
$(document).on('change', '.pesquisa input[id^=idIdParam], .pesquisasimples input[id^=idIdParam]', function () {
    var div = $(this).closest('.pesquisa, .pesquisasimples'), dsc = $(document.getElementById('dsc' + this.id.substring(2))), valor = $(this).val();
    if (!valor) return dsc.val('');
    if (div.hasClass('pesquisa'))
        utils.Ajax('ConsultaSimples/GetRegistroConsulta', { id: div.attr('rel'), idObjeto: valor }, function (descricao) { dsc.val(descricao || ''); }, 'GET');
    else
        utils.Ajax('PesquisaSimples/GetRegistro', { idCampo: div.attr('rel'), valor: valor }, function (descricao) { dsc.val(descricao || ''); }, 'GET');
});
$(function () { $('input.btnBusca:not([value])').val('...'); });
