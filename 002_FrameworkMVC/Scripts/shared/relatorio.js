// relatorio: páginas de relatórios (Relatorio/Index, _parametrosRelatorio, GeraRelatorio), do cubo (PivotGrid/GeraPivotGrid)
// e da grade (Grid/GeraGrid): árvore de relatórios, parâmetros, geração, exportação, impressão e layouts salvos.
var relatorio = {
    dto: null, idLayout: null, dinamico: false, sid: null,

    // POST com o corpo em JSON (os DTOs de relatório: parâmetros com listas de valores)
    PostJson: function (acao, dados, fcnSucesso) {
        return $.ajax({
            url: utils.UrlSistema() + acao, type: 'POST', contentType: 'application/json; charset=utf-8',
            data: JSON.stringify(dados), success: fcnSucesso, error: utils.TratarErro
        });
    },

    // árvore: relatórios com os layouts que o usuário pode gerar (GetRelatorios: [IdRelatorio, IdRelatorioPai, Titulo, Icone, IdNode, Dinamico])
    CarregarArvore: function (dinamico) {
        utils.Ajax('Relatorio/GetRelatorios', { dinamico: dinamico }, function (linhas) {
            var arvore = $('#fwArvoreRelatorios').empty(), vistos = {};
            $.each(linhas, function (i, r) {
                if (r[1] !== '') return;
                var layouts = $.grep(linhas, function (l) { return l[1] === r[0] && !vistos[l[4]] && (vistos[l[4]] = true); });
                if (layouts.length === 0) return;
                var ul = $('<ul></ul>');
                $.each(layouts, function (j, l) {
                    var partes = l[4].split('|');
                    $('<li></li>').append($('<a href="#" class="fwLayoutRelatorio"></a>').text(l[2])
                        .attr({ 'data-relatorio': partes[0], 'data-layout': partes[1] })
                        .click(function () { relatorio.CarregarParametros(partes[0], partes[1], dinamico); return false; })).appendTo(ul);
                });
                $('<li class="fwRelatorio"></li>').append($('<span></span>').text(r[2])).append(ul).appendTo(arvore);
            });
            if (arvore.children().length === 0) arvore.append('<li>Nenhum relatório disponível</li>');
        }, 'GET');
    },

    CarregarParametros: function (idRelatorio, idLayout, dinamico) {
        utils.Ajax('Relatorio/GetParametrosRelatorio', { idRelatorio: idRelatorio, idLayout: idLayout, dinamico: dinamico }, function (html) {
            $('#fwRelatorioResultado').empty();
            $('#fwParametrosRelatorio').html(html);
        });
    },

    // chamado pelo painel de parâmetros: o relatório (RelatorioDto) e o layout escolhidos
    Abrir: function (dto, idLayout, dinamico) {
        relatorio.dto = dto; relatorio.idLayout = idLayout; relatorio.dinamico = dinamico;
        if ($.fn.datepicker) $('#fwParametros .datepicker').datepicker({ dateFormat: 'dd/mm/yy' });
        $('#fwParametros .operador').change(function () {
            $('#' + $(this).attr('rel') + '_2').toggle($(this).val() === 'Between');
        });
    },

    // valores informados: parâmetro de valor único leva Valor; os outros são selecionados quando têm valor
    Parametros: function () {
        var lista = [];
        $.each(relatorio.dto.ListaParametrosRelatorio, function (i, p) {
            if (p.TipoParametro === 2) return;
            var v1 = $('#' + p.IdParametro + '_1').val() || '', v2 = $('#' + p.IdParametro + '_2').val() || '';
            if (p.FlagValorUnico) lista.push({ IdParametro: p.IdParametro, Valor: v1 });
            else if (v1 === '') lista.push({ IdParametro: p.IdParametro, FlagSelecionado: false });
            else lista.push({
                IdParametro: p.IdParametro, FlagSelecionado: true, Valor: v1,
                ListaValores: [{ Valor1: v1, Valor2: v2 || null, TipoComparacao: $('#operador_' + p.IdParametro).val() || 'Igual' }]
            });
        });
        return lista;
    },

    // "IdParametro=valor" dos parâmetros de valor único (PreparaRelatorioExport, GeraRelatorioParametros)
    ParametrosTexto: function () {
        return $.map(relatorio.Parametros(), function (p) { return p.Valor === undefined ? null : p.IdParametro + '=' + p.Valor; });
    },

    // os campos marcados como requeridos precisam de valor
    Verificar: function () {
        var faltando = $('#fwParametros .requerido').filter(function () { return $(this).val() === ''; });
        if (faltando.length === 0) return true;
        utils.ShowMessage('Informe: ' + $.map(faltando, function (c) { return $(c).attr('title'); }).join(', '), 'Atenção');
        return false;
    },

    Dados: function () {
        return { relatorioDto: { Id: relatorio.dto.Id, ListaParametrosRelatorio: relatorio.Parametros() }, idLayout: relatorio.idLayout, dinamico: relatorio.dinamico };
    },

    Mostrar: function (html) { $('#fwRelatorioResultado').html(html); },

    Gerar: function () { if (relatorio.Verificar()) relatorio.PostJson('Relatorio/GeraRelatorio', relatorio.Dados(), relatorio.Mostrar); },
    Pivot: function () { if (relatorio.Verificar()) relatorio.PostJson('PivotGrid/GeraPivotGrid', relatorio.Dados(), relatorio.Mostrar); },
    Grid: function () { if (relatorio.Verificar()) relatorio.PostJson('Grid/GeraGrid', relatorio.Dados(), relatorio.Mostrar); },

    VerSql: function () {
        relatorio.PostJson('Relatorio/VisualizaSql', relatorio.Dados(), function (sql) {
            relatorio.Mostrar($('<pre id="fwSqlRelatorio"></pre>').text(sql));
        });
    },

    // os parâmetros ficam na sessão (PreparaRelatorioExport) para a ação que gera o arquivo
    Preparar: function (fcn) {
        if (!relatorio.Verificar()) return;
        utils.Ajax('Relatorio/PreparaRelatorioExport', { idRelatorio: relatorio.dto.Id, idLayout: relatorio.idLayout, parametros: relatorio.ParametrosTexto() }, fcn);
    },

    Pdf: function () {
        relatorio.Preparar(function () {
            window.open(utils.UrlSistema() + 'Relatorio/GeraPdfRelatorioParametros?' + $.param({ idRelatorio: relatorio.dto.Id, idLayout: relatorio.idLayout, dinamico: relatorio.dinamico }));
        });
    },

    Matricial: function () {
        relatorio.Preparar(function () {
            utils.Ajax('Relatorio/GeraRelatorioMatricialParametros', { idRelatorio: relatorio.dto.Id, idLayout: relatorio.idLayout, dinamico: relatorio.dinamico }, function (sid) {
                relatorio.sid = sid;
                relatorio.Mostrar('<p id="fwMatricialGerado">Relatório matricial gerado. Escolha a impressora e imprima.</p>');
            }, 'GET');
        });
    },

    // o script do WebClientPrint (GetSriptImpressao*) e o trabalho de impressão do relatório guardado sob a sessão
    ImprimirMatricial: function () {
        if (!relatorio.sid) { utils.ShowMessage('Gere o relatório matricial antes de imprimir.', 'Atenção'); return; }
        $.get(utils.UrlSistema() + 'Relatorio/GetSriptImpressaoRelatorioMatricial', function (script) {
            $('body').append(script);
            jsWebClientPrint.print('printerName=' + encodeURIComponent($('#fwImpressora').val()) + '&sid=' + relatorio.sid);
        });
    },

    EnviarEmail: function (idSessao) {
        utils.Ajax('Relatorio/EnviarRelatorioEmail', {
            tipoExportacao: 'Pdf', assunto: $('#fwEmailAssunto').val() || document.title, corpoEmail: $('#fwEmailCorpo').val() || '',
            emailPara: $('#fwEmailPara').val().split(';'), idSessao: idSessao
        }, function (r) { utils.ShowMessage(r.Mensagem, 'E-mail'); });
    }
};

// cubo (PivotGrid/GeraPivotGrid): troca de tabela e de cubo, totais, exportação e cubos salvos
var pivot = {
    Dados: function (extra) {
        var p = $('#fwPivot');
        return $.extend({ idSessionPivotGrid: p.data('sessao'), idRelatorio: p.data('relatorio'), idLayout: p.data('layout'), dinamico: p.data('dinamico') }, extra);
    },
    Recarregar: function (acao, extra) {
        utils.Ajax('PivotGrid/' + acao, pivot.Dados(extra), function (html) { $('#fwPivot').replaceWith(html); }, 'GET');
    },
    AlterarTabela: function (tabela) { pivot.Recarregar('AlterarTabela', { tabela: tabela }); },
    AlterarCubo: function (idCubo) { pivot.Recarregar('AlterarCubo', { idCubo: idCubo }); },
    Totais: function (tipo) { pivot.Recarregar('AlteraVisualizacaoTotal', { idCubo: $('#fwPivotCubo').val(), tipoVisualizacao: tipo }); },

    SalvarCubo: function (novo) {
        var titulo = $('#fwPivotTitulo').val();
        if (!titulo) { utils.ShowMessage('Informe o título do cubo.', 'Atenção'); return; }
        utils.Ajax('PivotGrid/SaveCuboLayout', pivot.Dados({ idSequencia: novo ? 0 : $('#fwPivotCubo').val(), titulo: titulo, tabela: $('#fwPivotTabela option:selected').text() }),
            function (r) { utils.ShowMessage(r.Mensagem, 'Cubo'); pivot.AlterarCubo(r.Id); });
    },

    ExcluirCubo: function () {
        utils.Ajax('PivotGrid/ExcluirCuboLayout', { idSequencia: $('#fwPivotCubo').val() }, function () { pivot.AlterarTabela($('#fwPivotTabela').val()); });
    },

    // campos do cubo (GetCamposCubo): título, resumo, exibição e formato de cada um, que SaveCamposRelatorio aplica (área, ordem
    // e visibilidade ficam as da grade); "Salvar cubo" os grava
    Campos: function () {
        utils.Ajax('PivotGrid/GetCamposCubo', { idSessionPivotGrid: $('#fwPivot').data('sessao') }, function (campos) {
            var painel = $('#fwPivotCampos').show(), tabela = painel.find('table');
            tabela.find('tr:gt(0)').remove();
            $.each(campos, function (i, c) {
                var linha = $('<tr></tr>').data('campo', c).appendTo(tabela).append($('<td></td>').text(c.Name), '<td><input type="text" name="Caption" /></td>',
                    pivot.Opcoes('PivotSummaryType', painel.data('resumo')), pivot.Opcoes('PivotSummaryDisplayType', painel.data('exibicao')),
                    pivot.Opcoes('FormatType', painel.data('formato')), '<td><input type="text" name="FormatString" /></td>');
                linha.find('[name]').each(function () { $(this).val(c[this.name] === null ? '' : String(c[this.name])); });
            });
        }, 'GET');
    },
    Opcoes: function (nome, nomes) {
        var combo = $('<select name="' + nome + '"><option value=""></option></select>');
        $.each(nomes.split(','), function (i, n) { $('<option></option>').val(i).text(n).appendTo(combo); });
        return $('<td></td>').append(combo);
    },
    SalvarCampos: function () {
        var campos = $('#fwPivotCampos tr:gt(0)').map(function () {
            var c = $(this).data('campo');
            $(this).find('[name]').each(function () { c[this.name] = this.tagName !== 'SELECT' ? this.value : this.value === '' ? null : +this.value; });
            return c;
        }).get();
        utils.Ajax('PivotGrid/SaveCamposRelatorio', pivot.Dados({ idCubo: $('#fwPivotCubo').val(), camposRelatorio: JSON.stringify(campos) }),
            function (html) { $('#fwPivot').replaceWith(html); });
    },

    Exportar: function (tipo) {
        window.location = utils.UrlSistema() + 'PivotGrid/ExportTo?' + $.param({
            ExportType: tipo, PrintFilterHeaders: true, PrintColumnHeaders: true, PrintRowHeaders: true, PrintDataHeaders: true,
            idSessionPivotGrid: $('#fwPivot').data('sessao')
        });
    }
};

// grade (Grid/GeraGrid): jqxGrid com os registros de uma tabela do relatório e o estado (colunas, ordem) salvo por layout
var gradeRelatorio = {
    Dados: function (extra) {
        var g = $('#fwGrade');
        return $.extend({ idSessionGrid: g.data('sessao'), idRelatorio: g.data('relatorio'), idLayout: g.data('layout'), dinamico: g.data('dinamico') }, extra);
    },

    Montar: function (dados, estado) {
        var linhas = typeof dados === 'string' ? $.parseJSON(dados) : dados, campos = [];
        if (linhas.length > 0) $.each(linhas[0], function (k) { campos.push(k); });
        else campos = $('#fwGrade').data('colunas').split(',');
        var grade = $('#fwGradeDados');
        if (grade.data('jqxWidget')) grade.jqxGrid('destroy');
        grade = $('<div id="fwGradeDados"></div>').appendTo($('#fwGradeArea').empty());
        grade.jqxGrid({
            width: '100%', autoheight: true, sortable: true, columnsresize: true, pageable: true, pagesize: 20,
            source: new $.jqx.dataAdapter({ localdata: linhas, datatype: 'array', datafields: $.map(campos, function (c) { return { name: c }; }) }),
            columns: $.map(campos, function (c) { return { text: c, datafield: c }; })
        });
        if (estado) grade.jqxGrid('loadstate', typeof estado === 'string' ? $.parseJSON(estado) : estado);
    },

    Cubos: function (cubos, selecionado) {
        var combo = $('#fwGradeCubo').empty();
        $.each(cubos, function (i, c) { $('<option></option>').val(c.Key).text(c.Value).appendTo(combo); });
        if (selecionado !== undefined) combo.val(selecionado);
    },

    AlterarTabela: function (tabela) {
        utils.Ajax('Grid/AlterarTabela', gradeRelatorio.Dados({ tabela: tabela }), function (r) {
            gradeRelatorio.Cubos(r.listaCubos);
            gradeRelatorio.Montar(r.dados, r.cuboSelecionado);
        }, 'GET');
    },

    AlterarCubo: function (idCubo) {
        utils.Ajax('Grid/AlterarCubo', { idCubo: idCubo, idSessionGrid: $('#fwGrade').data('sessao'), dinamico: $('#fwGrade').data('dinamico') }, function (r) {
            if (r.estado) $('#fwGradeDados').jqxGrid('loadstate', $.parseJSON(r.estado));
        }, 'GET');
    },

    Salvar: function (novo) {
        var titulo = $('#fwGradeTitulo').val();
        if (!titulo) { utils.ShowMessage('Informe o título do layout.', 'Atenção'); return; }
        utils.Ajax('Grid/SaveGridLayout', gradeRelatorio.Dados({
            idSequencia: novo ? 0 : $('#fwGradeCubo').val(), titulo: titulo, tabela: $('#fwGradeTabela option:selected').text(),
            estado: JSON.stringify($('#fwGradeDados').jqxGrid('savestate'))
        }), function (r) { gradeRelatorio.Cubos(r.Cubos, r.IdCuboSalvo); utils.ShowMessage(r.Mensagem, 'Layout'); });
    },

    Excluir: function () {
        utils.Ajax('Grid/ExcluirGridLayout', gradeRelatorio.Dados({ idSequencia: $('#fwGradeCubo').val(), tabela: $('#fwGradeTabela option:selected').text() }),
            function (r) { gradeRelatorio.Cubos(r.Cubos); });
    }
};
