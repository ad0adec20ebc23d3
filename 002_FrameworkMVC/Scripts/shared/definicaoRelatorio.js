// definicao: página de definição de relatórios (Relatorio/Definicao): parâmetros, comandos, regras e ligações editados na
// página (painéis _manutencao*) e gravados juntos (SaveDefinicaoRelatorio); relatório e layouts gravados um a um;
// cópia, exclusão, exportação e importação de definições.
var definicao = {
    dto: null, dinamico: false,

    // a lista de cada seção e como cada item aparece nela
    secoes: {
        Parametro: { lista: 'ListaParametrosRelatorio', texto: function (p) { return p.IdParametro + ' (' + (p.Label || '') + ')'; } },
        Comando: { lista: 'ListaComandosRelatorio', texto: function (c) { return c.Id; } },
        Regra: { lista: 'ListaRegrasRelatorio', texto: function (r) { return r.IdRegra; } },
        Ligacao: { lista: 'ListaLigacoesRelatorio', texto: function (l) { return l.ComandoPai + ' > ' + l.ComandoFilho; } },
        Layout: { lista: 'ListaLayoutsRelatorio', texto: function (l) { return l.Titulo + ' (' + l.Id + ')'; } }
    },

    Iniciar: function (dto, dinamico) {
        definicao.dto = dto; definicao.dinamico = dinamico;
        $.each(definicao.secoes, function (s) { dto[definicao.secoes[s].lista] = dto[definicao.secoes[s].lista] || []; });
        utils.Ajax('Relatorio/GetRelatoriosBase', { dinamico: dinamico }, function (linhas) {
            var combo = $('#fwDefinicaoRelatorios').empty();
            $.each(linhas, function (i, r) { $('<option></option>').val(r[0]).text(r[1]).appendTo(combo); });
            combo.val(dto.Id);
        }, 'GET');
        definicao.Listar();
    },

    Ir: function (id) { window.location = utils.UrlSistema() + (definicao.dinamico ? 'Relatorio/DefinicaoDinamico/' : 'Definicao/') + encodeURIComponent(id); },

    Listar: function () {
        $.each(definicao.secoes, function (tipo, secao) {
            var ul = $('#fwSecao' + tipo + ' ul').empty();
            $.each(definicao.dto[secao.lista], function (i, item) {
                var li = $('<li></li>').attr('data-id', tipo === 'Layout' ? item.Id : i).appendTo(ul);
                if (tipo === 'Layout') li.append($('<input type="checkbox" class="fwExportarLayout" />').val(definicao.dto.Id + ';' + item.Id));
                li.append($('<span></span>').text(secao.texto(item)));
                li.append($('<a href="#" class="fwEditar"> editar</a>').click(function () { definicao.Editar(tipo, i); return false; }));
                if (tipo === 'Layout') {
                    li.append($('<a href="#" class="fwCopiar"> copiar</a>').click(function () { definicao.CopiarLayout(item); return false; }));
                    li.append($('<a href="#" class="fwGerarLayout"> gerar layout</a>').click(function () { definicao.GerarLayout(item); return false; }));
                    li.append($('<a href="#" class="fwDesigner"> designer</a>').click(function () { definicao.Designer(item); return false; }));
                }
                li.append($('<a href="#" class="fwRemover"> excluir</a>').click(function () { definicao.Remover(tipo, i); return false; }));
            });
        });
    },

    // o painel de manutenção do item (GetManutencao*): os campos mnt_* levam o valor das propriedades de mesmo nome
    Editar: function (tipo, indice) {
        var secao = definicao.secoes[tipo] || { lista: null }, item = indice >= 0 && secao.lista ? definicao.dto[secao.lista][indice] : {};
        var dados = { dinamico: definicao.dinamico, idRelatorio: tipo === 'Relatorio' ? indice : definicao.dto.Id, idLayout: indice >= 0 && tipo === 'Layout' ? item.Id : '-1' };
        if (tipo === 'Ligacao' && item.ItemsLigacao && item.ItemsLigacao.length) $.extend(item, item.ItemsLigacao[0]);
        utils.Ajax('Relatorio/GetManutencao' + tipo, dados, function (html) {
            var painel = $('#fwManutencao').html(html);
            painel.find('[id^=mnt_]').each(function () {
                var campo = this.id.substring(4), v = item[campo];
                if (v === undefined || v === null || tipo === 'Layout' || tipo === 'Relatorio') return;
                if (this.type === 'checkbox') this.checked = !!v;
                else if (this.tagName === 'SELECT' && typeof v === 'number') this.selectedIndex = v;
                else $(this).val(v);
            });
            painel.dialog({
                modal: true, width: 640, title: tipo, close: function () { painel.dialog('destroy').empty(); },
                buttons: [{ text: 'OK', id: 'btnOkManutencao', click: function () { definicao.Confirmar(tipo, indice, painel); } },
                    { text: 'Cancelar', click: function () { painel.dialog('close'); } }]
            });
        });
    },

    Confirmar: function (tipo, indice, painel) {
        var item = {};
        painel.find('[id^=mnt_]').each(function () { item[this.id.substring(4)] = this.type === 'checkbox' ? this.checked : $(this).val(); });
        if (tipo === 'Relatorio') {
            utils.Ajax('Relatorio/SaveRelatorio', { 'relatorioDto.Id': item.Id, 'relatorioDto.Titulo': item.Titulo, dinamico: definicao.dinamico },
                function () { definicao.Ir(item.Id); });
            return;
        }
        if (tipo === 'Layout') {
            utils.Ajax('Relatorio/SaveLayoutRelatorio', $.extend({ dinamico: definicao.dinamico }, definicao.Prefixar('layoutRelatorioDto', $.extend(item, { IdRelatorio: definicao.dto.Id }))),
                function () { definicao.Ir(definicao.dto.Id); });
            return;
        }
        if (tipo === 'Ligacao') item = { ComandoPai: item.ComandoPai, ComandoFilho: item.ComandoFilho, ItemsLigacao: [{ CampoPai: item.CampoPai, CampoFilho: item.CampoFilho }] };
        var lista = definicao.dto[definicao.secoes[tipo].lista];
        if (indice >= 0) lista[indice] = $.extend(lista[indice], item); else lista.push(item);
        painel.dialog('close');
        definicao.Listar();
    },

    Prefixar: function (prefixo, obj) {
        var r = {};
        $.each(obj, function (k, v) { r[prefixo + '.' + k] = v; });
        return r;
    },

    Remover: function (tipo, indice) {
        if (tipo === 'Layout') {
            utils.Ajax('Relatorio/ExcluirLayoutRelatorio', { idRelatorio: definicao.dto.Id, idLayout: definicao.dto.ListaLayoutsRelatorio[indice].Id, dinamico: definicao.dinamico },
                function () { definicao.Ir(definicao.dto.Id); });
            return;
        }
        definicao.dto[definicao.secoes[tipo].lista].splice(indice, 1);
        definicao.Listar();
    },

    // parâmetros, comandos, regras e ligações da página; o esquema (XSD) dos comandos é gravado junto
    Gravar: function () {
        var d = definicao.dto;
        relatorio.PostJson('Relatorio/SaveDefinicaoRelatorio', {
            relatorioDto: { Id: d.Id, ListaParametrosRelatorio: d.ListaParametrosRelatorio, ListaComandosRelatorio: d.ListaComandosRelatorio, ListaRegrasRelatorio: d.ListaRegrasRelatorio, ListaLigacoesRelatorio: d.ListaLigacoesRelatorio },
            gravarXsd: true, dinamico: definicao.dinamico
        }, function () { definicao.Ir(d.Id); });
    },

    VerSql: function () {
        relatorio.PostJson('Relatorio/VisualizaSql', { relatorioDto: { Id: definicao.dto.Id, ListaParametrosRelatorio: [] }, dinamico: definicao.dinamico },
            function (sql) { $('#fwSqlDefinicao').text(sql); });
    },

    EditarRelatorio: function (id) { definicao.Editar('Relatorio', id); },

    CopiarRelatorio: function () {
        var titulo = window.prompt('Título do novo relatório', definicao.dto.Titulo + ' (cópia)');
        if (titulo) utils.Ajax('Relatorio/SaveRelatorioCopia', { idRelatorio: definicao.dto.Id, tituloNovoRelatorio: titulo, dinamico: definicao.dinamico },
            function (r) { utils.ShowMessage(r.Mensagem, 'Cópia'); });
    },

    ExcluirRelatorio: function () {
        utils.Ajax('Relatorio/ExcluirRelatorio', { idRelatorio: definicao.dto.Id, dinamico: definicao.dinamico },
            function () { window.location = utils.UrlSistema() + (definicao.dinamico ? 'Relatorio/Dinamico' : 'Relatorio/Index'); });
    },

    CopiarLayout: function (layout) {
        var titulo = window.prompt('Título do novo layout', layout.Titulo + ' (cópia)');
        if (titulo) utils.Ajax('Relatorio/SaveLayoutRelatorioCopia', {
            idRelatorio: definicao.dto.Id, idLayout: layout.Id, idRelatorioDestino: definicao.dto.Id, tituloNovoLayout: titulo, idNovoLayout: titulo, dinamico: definicao.dinamico
        }, function () { definicao.Ir(definicao.dto.Id); });
    },

    // um layout novo montado das colunas dos comandos (SaveLayoutDinamico)
    GerarLayout: function (layout) {
        var id = window.prompt('Código do novo layout', layout.Id + 'Gerado');
        if (id) relatorio.PostJson('Relatorio/SaveLayoutDinamico', { relatorioDto: { Id: definicao.dto.Id }, idLayout: id, tituloLayout: id, dinamico: definicao.dinamico },
            function () { definicao.Ir(definicao.dto.Id); });
    },

    // o layout aberto no designer externo: os dados ficam na sessão (EditarLayout) e o designer os lê em api/WebApiRelatorio
    Designer: function (layout) {
        relatorio.PostJson('Relatorio/EditarLayout', { relatorioDto: { Id: definicao.dto.Id, ListaParametrosRelatorio: [] }, idLayout: layout.Id, dinamico: definicao.dinamico }, function (sessao) {
            utils.ShowMessage('Dados do layout para o designer: <a id="fwLinkDesigner" href="' + utils.UrlSistema() + 'api/WebApiRelatorio" target="_blank">api/WebApiRelatorio</a> (sessão ' + sessao + ')', 'Designer');
        });
    },

    Exportar: function () {
        var marcados = $.map($('.fwExportarLayout:checked'), function (c) { return $(c).val(); });
        if (marcados.length === 0) { utils.ShowMessage('Marque os layouts a exportar.', 'Atenção'); return; }
        window.location = utils.UrlSistema() + 'Relatorio/ExportarRelatorios?' + $.param({ dados: marcados.join(','), dinamico: definicao.dinamico });
    },

    // o arquivo exportado: Listar mostra os relatórios e layouts dele; Importar grava os marcados
    Importar: function (acao) {
        var form = new FormData($('#fwImportarRelatorios')[0]);
        form.append('acao', acao);
        form.append('selecao', $.map($('.fwImportarLayout:checked'), function (c) { return $(c).val(); }).join(','));
        $.ajax({
            url: utils.UrlSistema() + 'Relatorio/ImportarRelatorios?dinamico=' + definicao.dinamico, type: 'POST', data: form, processData: false, contentType: false,
            error: utils.TratarErro,
            success: function (itens) {
                var ul = $('#fwListaImportacao').empty();
                $.each(itens, function (i, it) {
                    $('<li></li>').append($('<input type="checkbox" class="fwImportarLayout" checked />').val(it.IdRelatorio + ';' + it.IdLayout))
                        .append($('<span></span>').text(it.NomeRelatorio + ' - ' + it.NomeLayout)).appendTo(ul);
                });
                if (acao === 'Importar') utils.ShowMessage('Relatórios importados.', 'Importação');
            }
        });
    }
};
