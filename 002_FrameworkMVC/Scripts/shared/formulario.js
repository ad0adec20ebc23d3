// TFormulario: um formulário da página (campos, botões padrão e grid), ligado às ações do controller que o serve:
// FormulariosBD (formulários definidos no banco) ou Formularios (definidos numa view Razor).
// TipoFormulario do FormularioDto: 0 Cadastro, 1 Pesquisa, 3 Inline (grid editável), 4 Offline (detalhe gravado com o mestre).
function TFormulario(id, controle) {
    this.id = id;
    this.controle = controle || 'FormulariosBD';
    this.formulario = null;
    this.tipoOperacao = 'Insert';
    this.filtros = [];
    this.registros = [];
    this.linhaEdicao = -1;
    this.permissoes = { Insert: true, Update: true, Delete: true };
    TFormulario.instancias.push(this);
}
TFormulario.instancias = [];

TFormulario.prototype = {
    Offline: function () { return this.formulario.TipoFormulario === 4; },
    Inline: function () { return this.formulario.TipoFormulario === 3; },
    Campos: function () { return this.formulario.ListaCampos || []; },
    Elemento: function (campo) { return $('#' + (/^Pesquisa(Simples)?Field$/.test(campo.CampoHtml) ? 'idIdParam' : '') + this.id + '_' + campo.CampoTabela); },
    Botao: function (nome) { return $('#' + this.id + '_' + nome); },
    Url: function (acao) { return this.controle + '/' + acao; },

    GetValor: function (campo) {
        var el = this.Elemento(campo);
        if (el.is(':checkbox')) return el.is(':checked') ? 'true' : 'false';
        if (campo.CampoHtml === 'FileField') return el.data('valor') || '';
        return el.val();
    },

    SetValor: function (campo, valor) {
        var el = this.Elemento(campo);
        valor = utilsFormulario.FormatarValor(valor);
        if (el.is(':checkbox')) el.prop('checked', valor === true || valor === 'true' || valor === 1);
        else if (campo.CampoHtml === 'FileField') { el.val(''); el.data('valor', valor || ''); }
        else el.val(valor === null || valor === undefined ? '' : (campo.Tipo === 2 ? mascaras.Decimal(valor, campo.CasasDecimais || 2) : valor));
        // campo de pesquisa: a descrição do código (utilsConsulta)
        if (/^Pesquisa(Simples)?Field$/.test(campo.CampoHtml)) el.trigger('change');
    },

    // os campos com os valores da tela: ListaCampos de um FormularioDto / FormularioTransacaoDto
    GetDto: function () {
        var self = this;
        return {
            Id: this.id, TipoOperacao: this.tipoOperacao,
            ListaCampos: $.map(this.Campos(), function (c) { return { Id: c.Id, CampoTabela: c.CampoTabela, CampoHtml: c.CampoHtml, Valor: self.GetValor(c) }; })
        };
    },

    // valores por CampoTabela (registro)
    GetRegistro: function () {
        var self = this, registro = {};
        $.each(this.Campos(), function (i, c) { registro[c.CampoTabela] = self.GetValor(c); });
        return registro;
    },

    PreencherCampos: function (registro) {
        var self = this;
        $.each(this.Campos(), function (i, c) { self.SetValor(c, utilsFormulario.ValorRegistro(registro, c.CampoTabela)); });
    },

    // parâmetros (CampoValor) das chaves de um registro, ou dos campos de parâmetro quando registro é o do mestre
    GetParametros: function (registro, apenasParametros) {
        var self = this, lista = [];
        $.each(this.Campos(), function (i, c) {
            var chave = $.grep(self.formulario.ListaCamposChave || [], function (k) { return k.IdCampo === c.Id; }).length > 0;
            if (apenasParametros ? c.FlagParametro : chave)
                lista.push({ CampoTabela: c.CampoTabela, ValorCampo: String(utilsFormulario.ValorRegistro(registro || self.GetRegistro(), c.CampoTabela) || '') });
        });
        return lista;
    },

    Post: function (acao, dados, fcnSucesso) {
        return $.ajax({ url: utils.UrlSistema() + this.Url(acao), type: 'POST', contentType: 'application/json; charset=utf-8',
            data: JSON.stringify(dados), success: fcnSucesso, error: utils.TratarErro });
    },

    Iniciar: function () {
        var self = this;
        mascaras.Aplicar('#' + this.id + '_formulario');
        this.Botao('BtnNovo').click(function () { self.Novo(); });
        this.Botao('BtnGravar').click(function () { self.Gravar(); });
        this.Botao('BtnGravarNovo').click(function () { self.Gravar(true); });
        this.Botao('BtnExcluir').click(function () { self.Excluir(); });
        this.Botao('BtnCancelar').click(function () { self.MostrarPesquisa(); });
        this.Botao('BtnSelecionar').click(function () { if (self.Selecionar) self.Selecionar(); });
        $('#' + this.id + '_formulario .btnDownloadAnexo').val('Baixar').click(function () { self.Download($(this).attr('rel')); });
        $('#' + this.id + '_formulario .btnLimpar').val('Apagar').click(function () { $('#' + self.id + '_' + $(this).attr('rel')).val('').data('valor', ''); });
        // eventos dos objetos (EventoObjeto): MetodoSistema e MetodoCliente no evento NomeEvento do objeto
        $.each(this.formulario.ListaObjetosHtml || [], function (i, objeto) {
            $.each(objeto.ListaEventos || [], function (j, evento) {
                self.Botao(objeto.IdHtml).on(evento.NomeEvento, new Function('event', (evento.MetodoSistema || '') + (evento.MetodoCliente || '')));
            });
        });
        this.CriarGrid();
        if (this.Inline()) this.IniciarInline();
        var exportar = utils.GetMenuExportacaoGridFormulario(this.id, this.id + '_jqxgrid');
        if (!this.Offline()) this.Botao('jqxgrid').after($('<div class="fwBarraGrid"></div>').append(exportar));
        if (!this.Offline() && !this.Inline()) this.MostrarPesquisa();
    },

    MostrarPesquisa: function () {
        if (this.Offline()) { $('#' + this.id + '_cadastro').hide(); return; }
        $('#' + this.id + '_cadastro').hide();
        $('#' + this.id + '_pesquisa').show();
        this.Atualizar();
    },

    MostrarCadastro: function () {
        if (!this.Offline()) $('#' + this.id + '_pesquisa').hide();
        $('#' + this.id + '_cadastro').show();
        this.Botao('BtnExcluir').toggle(this.tipoOperacao === 'Update' && this.permissoes.Delete);
        this.Botao('BtnGravar').add(this.Botao('BtnGravarNovo')).toggle(this.permissoes[this.tipoOperacao] !== false);
    },

    Colunas: function () {
        return $.map($.grep(this.Campos(), function (c) { return c.ExibeGrid; }).sort(function (a, b) { return a.GridPosicao - b.GridPosicao; }), function (c) {
            var coluna = { text: c.Label, datafield: c.CampoTabela, editable: !c.ApenasLeitura, cellsalign: c.Tipo === 2 ? 'right' : 'left', cellsformat: c.Tipo === 2 ? 'd' + (c.CasasDecimais || 2) : '' };
            if (c.GridTamanho > 0) coluna.width = c.GridTamanho + '%';
            return coluna;
        });
    },

    // grid do formulário: paginação, ordem e filtros no servidor (GetRegistrosFormularioGrid); no Offline os registros ficam na página
    CriarGrid: function () {
        var self = this, grid = this.Botao('jqxgrid');
        var campos = $.map(this.Colunas(), function (c) { return { name: c.datafield }; });
        var source = { datatype: 'json', datafields: campos, localdata: this.registros };
        if (!this.Offline() && !this.Inline()) {
            source = { datatype: 'json', datafields: campos, url: utils.UrlSistema() + this.Url('GetRegistrosFormularioGrid'), sort: function () { grid.jqxGrid('updatebounddata', 'sort'); } };
            this.adapter = new $.jqx.dataAdapter(source, {
                loadServerData: function (dados, src, callback) {
                    $.ajax({ url: utils.UrlSistema() + self.Url('GetRegistrosFormularioGrid'), type: 'POST', error: utils.TratarErro,
                        data: { formularioId: self.id, pagenum: dados.pagenum, pagesize: dados.pagesize, limit: dados.pagesize,
                            sortdatafield: dados.sortdatafield || '', sortorder: dados.sortorder || '', pesquisaUnificada: false,
                            listaParametros: JSON.stringify([]), filtros: JSON.stringify(self.filtros) },
                        success: function (data) {
                            var total = data.TotalRows !== undefined ? data.TotalRows : data.Rows;
                            var linhas = data.TotalRows !== undefined ? data.Rows : data.Data;
                            callback({ records: utilsFormulario.FormatarRegistros(linhas), totalrecords: total });
                        } });
                } });
            grid.jqxGrid({ width: '100%', autoheight: true, source: this.adapter, theme: getTheme(), localization: getLocalization(),
                pageable: true, pagesize: 10, pagesizeoptions: ['10', '20', '50'], sortable: true, virtualmode: true,
                rendergridrows: function () { return self.adapter.records; }, columns: this.Colunas(),
                ready: function () { self.gridPronto = true; self.Atualizar(); } });
            this.CriarFiltro(grid);
        } else {
            this.adapter = new $.jqx.dataAdapter(source);
            grid.jqxGrid({ width: '100%', autoheight: true, source: this.adapter, theme: getTheme(), localization: getLocalization(),
                editable: this.Inline(), selectionmode: this.Inline() ? 'singlecell' : 'singlerow', columns: this.Colunas() });
        }
        grid.on('rowdoubleclick', function (e) { if (!self.Inline()) self.Editar(e.args.rowindex); });
    },

    // filtro simples acima da grid: campo, "Contenha" e o texto (FiltrosFormulario)
    CriarFiltro: function (grid) {
        var self = this, barra = $('<div class="fwFiltro"></div>'), campo = $('<select id="' + this.id + '_filtroCampo"></select>');
        $.each(this.Colunas(), function (i, c) { campo.append($('<option></option>').val(c.datafield).text(c.text)); });
        var texto = $('<input type="text" id="' + this.id + '_filtroValor" />');
        var botao = $('<button type="button" id="' + this.id + '_BtnFiltrar">Filtrar</button>').click(function () {
            self.filtros = texto.val() ? [{ Campo: campo.val(), Operador: 'Contenha', Valor: texto.val() }] : [];
            self.Atualizar();
        });
        grid.before(barra.append(campo, texto, botao));
    },

    Atualizar: function () {
        if (this.Offline() || this.Inline()) this.adapter._source.localdata = this.registros;
        else if (!this.gridPronto) return;
        this.Botao('jqxgrid').jqxGrid('updatebounddata');
    },

    LinhaGrid: function (indice) { return this.Botao('jqxgrid').jqxGrid('getrowdata', indice); },

    Novo: function () {
        var self = this;
        this.tipoOperacao = 'Insert';
        this.linhaEdicao = -1;
        this.Post('GetRegistroFormularioNovo', { formularioId: this.id }, function (data) {
            if (data.Registros) $.each(data.Registros.ListaCampos, function (i, c) { self.SetValor(c, c.Valor); });
            else self.PreencherCampos(data.DisableControlesRelatorios);
            $.each(TFormulario.Detalhes(self), function (i, d) { d.registros = []; d.Atualizar(); });
            self.MostrarCadastro();
        });
    },

    Editar: function (indice) {
        var self = this, linha = this.LinhaGrid(indice);
        this.linhaEdicao = indice;
        this.tipoOperacao = 'Update';
        if (this.Offline()) { this.PreencherCampos(linha); this.MostrarCadastro(); return; }
        this.Post('GetRegistroFormulario', { formularioId: this.id, listaParametros: this.GetParametros(linha) }, function (data) {
            var registros = $.parseJSON(data.Registros || data.DisableControlesRelatorios);
            self.PreencherCampos(registros[0]);
            $.each(TFormulario.Detalhes(self), function (i, d) { d.CarregarDetalhe(registros[0]); });
            self.MostrarCadastro();
        });
    },

    // registros do detalhe (Offline) do registro do mestre
    CarregarDetalhe: function (registroMestre) {
        var self = this;
        this.Post('GetRegistrosFormulario', { formularioId: this.id, listaParametros: this.GetParametros(registroMestre, true), filtros: [], limit: -1 }, function (data) {
            self.registros = utilsFormulario.FormatarRegistros($.parseJSON(data));
            self.Atualizar();
        });
    },

    VerificarRequeridos: function () {
        var self = this, campo = utilsFormulario.CampoRequeridoVazio(this.Campos(), function (c) { return self.GetValor(c); });
        if (campo) { utils.ShowMessage('O campo <b>' + campo.Label + '</b> é obrigatório.', 'Atenção'); this.Elemento(campo).focus(); }
        return campo === null;
    },

    Gravar: function (novo) {
        var self = this;
        if (!this.VerificarRequeridos()) return;
        if (this.Offline()) return this.GravarOffline();
        var fcnRetorno = function (confirmacao) {
            utils.ShowMessage(utilsFormulario.MensagemConfirmacao(confirmacao), confirmacao.Sucesso ? 'Gravado' : 'Atenção');
            if (confirmacao.Sucesso) { if (novo) self.Novo(); else self.MostrarPesquisa(); }
        };
        var arquivos = $.grep(this.Campos(), function (c) { return c.CampoHtml === 'FileField' && self.Elemento(c)[0] && self.Elemento(c)[0].files.length > 0; });
        var detalhes = TFormulario.Detalhes(this);
        if (arquivos.length > 0) {
            var dados = new FormData();
            dados.append('idFormulario', this.id);
            dados.append('TipoOperacao', this.tipoOperacao);
            $.each(this.Campos(), function (i, c) { if (c.CampoHtml !== 'FileField') dados.append(c.CampoTabela, self.GetValor(c)); });
            $.each(arquivos, function (i, c) { dados.append(c.CampoTabela, self.Elemento(c)[0].files[0]); });
            $.ajax({ url: utils.UrlSistema() + this.Url('SaveRegistroFormularioSubmit'), type: 'POST', data: dados, processData: false, contentType: false,
                success: fcnRetorno, error: utils.TratarErro });
        } else if (detalhes.length > 0) {
            var dadosDetail = $.map(detalhes, function (d) { var item = {}; item[d.id] = $.grep(d.registros, function (r) { return r.operacaoCRUD; }); return item; });
            this.Post('SaveRegistroFormularioComDetails', { formulario: this.GetDto(), dadosDetail: JSON.stringify(dadosDetail) }, fcnRetorno);
        } else
            this.Post('SaveRegistroFormulario', { formulario: this.GetDto() }, fcnRetorno);
    },

    // detalhe: o registro fica na página (operacaoCRUD) até o mestre ser gravado
    GravarOffline: function () {
        var registro = this.GetRegistro();
        if (this.linhaEdicao >= 0) {
            var atual = this.registros[this.linhaEdicao];
            registro.operacaoCRUD = atual.operacaoCRUD === 'Insert' ? 'Insert' : 'Update';
            this.registros[this.linhaEdicao] = registro;
        } else {
            registro.operacaoCRUD = 'Insert';
            this.registros.push(registro);
        }
        this.linhaEdicao = -1;
        this.Atualizar();
        $('#' + this.id + '_cadastro').hide();
    },

    Excluir: function () {
        var self = this;
        if (this.Offline()) {
            var atual = this.registros[this.linhaEdicao];
            if (atual && atual.operacaoCRUD === 'Insert') this.registros.splice(this.linhaEdicao, 1);
            else if (atual) atual.operacaoCRUD = 'Delete';
            this.linhaEdicao = -1;
            this.Atualizar();
            $('#' + this.id + '_cadastro').hide();
            return;
        }
        var remover = $.map(TFormulario.Detalhes(this), function (d) { var item = {}; item[d.id] = d.registros; return item; });
        this.tipoOperacao = 'Delete';
        this.Post('DeleteRegistroFormulario', { formulario: this.GetDto(), dadosDetailRemover: JSON.stringify(remover) }, function (confirmacao) {
            utils.ShowMessage(utilsFormulario.MensagemConfirmacao(confirmacao), 'Exclusão');
            if (confirmacao.Sucesso) self.MostrarPesquisa();
        });
    },

    // arquivo gravado num campo (Formularios/Download)
    Download: function (campoTabela) {
        window.location = utils.UrlSistema() + 'Formularios/Download?' + $.param({ formularioId: this.id, campo: campoTabela,
            listaParametros: JSON.stringify(this.GetParametros()) });
    }
};

// formulários detalhe (Offline) mostrados na mesma página que o mestre
TFormulario.Detalhes = function (mestre) {
    return $.grep(TFormulario.instancias, function (f) { return f !== mestre && f.formulario && f.Offline() && !mestre.Offline(); });
};
