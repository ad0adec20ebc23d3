// rib: o editor de formulários (Views/Rib/Rib.cshtml). Cada linha das tabelas é um ParametrosSave (campo, objeto, objeto
// novo ou componente do sistema) com os seus eventos; Gravar envia todas a RibManutencao/SaveLayoutFormulario.
var rib = {
    linhas: [],
    eventosFormulario: null,
    atual: null,

    Url: function (acao) { return utils.UrlSistema() + 'RibManutencao/' + acao; },

    Eventos: function (lista) {
        return $.map(lista || [], function (e) { return { IdEvento: e.IdEvento, NomeEvento: e.NomeEvento, FuncaoJavascriptCliente: e.MetodoCliente, FuncaoJavascriptSistema: e.MetodoSistema }; });
    },

    Iniciar: function (dados) {
        var self = this;
        this.id = dados.Id;
        this.locais = dados.Locais;
        this.eventosFormulario = { Tipo: 'form', Id: dados.Id, tag: '', Eventos: this.Eventos(dados.ListaEventos) };
        $.each(dados.ListaCampos, function (i, c) {
            self.linhas.push({ Tipo: 'campo', Id: c.Id, Label: c.Label, Classe: c.Mascara, Linha: c.PosicaoLinha, Coluna: c.PosicaoColuna, Pct: c.TamanhoColuna,
                LocalRender: self.locais[c.LocalRender], Invisivel: !c.Visivel, ApenasLeitura: c.ApenasLeitura, Requerido: c.Requerido, ExibeGrid: c.ExibeGrid,
                tag: 'input', Eventos: self.Eventos(c.ListaEventos) });
        });
        $.each(dados.ListaObjetosHtml, function (i, o) { self.linhas.push(self.Objeto('ObjetoHtml', o)); });
        $.each(dados.Sistema, function (i, o) { self.linhas.push(self.Objeto('ComponenteSistema', o)); });
        this.Desenhar();
        $('#rib_Adicionar').click(function () { self.Adicionar(); });
        $('#rib_Gravar').click(function () { self.Gravar(); });
        $('#rib_EventosFormulario').click(function () { self.AbrirEventos(self.eventosFormulario); });
        $('#rib_InserirFuncao').click(function () { self.InserirFuncao(); });
        $('#rib_AplicarEvento').click(function () { self.AplicarEvento(); });
    },

    Objeto: function (tipo, o) {
        return { Tipo: tipo, Id: tipo === 'ComponenteSistema' ? o.Id : o.IdHtml, Label: o.Label, Classe: o.ClasseCss, Linha: o.PosicaoLinha, Coluna: o.PosicaoColuna,
            Pct: o.TamanhoColuna, TamanhoLinha: o.TamanhoLinha, LocalRender: this.locais[o.LocalRender], Invisivel: o.Invisivel, ApenasLeitura: o.Disabled,
            IdTipoObjetoHtml: o.TipoObjetoHtml ? o.TipoObjetoHtml.Id : null, FormularioRef: o.IdFormularioRef, ConsultaRef: o.IdConsultaRef, ParametrosRef: o.ParametrosRef,
            tag: o.TipoObjetoHtml ? o.TipoObjetoHtml.TagHtml : '', Eventos: this.Eventos(o.ListaEventos) };
    },

    // uma tabela por tipo de linha; os campos de edição gravam direto na linha (data-prop)
    Desenhar: function () {
        var self = this;
        var colunas = { rib_Campos: ['campo'], rib_Objetos: ['ObjetoHtml', 'NovoObjetoHtml'], rib_Sistema: ['ComponenteSistema'] };
        $.each(colunas, function (tabela, tipos) {
            var t = $('#' + tabela).empty().append('<tr><th>Id</th><th>Rótulo</th><th>Linha</th><th>Coluna</th><th>Tamanho %</th><th>Local</th><th>Invisível</th>'
                + '<th>Somente leitura</th>' + (tabela === 'rib_Campos' ? '<th>Requerido</th><th>Na grid</th><th>Máscara</th>' : '') + '<th></th></tr>');
            $.each($.grep(self.linhas, function (l) { return $.inArray(l.Tipo, tipos) >= 0; }), function (i, linha) {
                var tr = $('<tr></tr>').attr('id', 'rib_' + linha.Id).append($('<td></td>').text(linha.Id));
                var texto = function (prop) { return $('<td></td>').append($('<input type="text" />').attr('size', prop === 'Label' ? 24 : 5).attr('data-prop', prop).val(linha[prop] === null || linha[prop] === undefined ? '' : linha[prop])); };
                var marca = function (prop) { return $('<td></td>').append($('<input type="checkbox" />').attr('data-prop', prop).prop('checked', !!linha[prop])); };
                tr.append(texto('Label'), texto('Linha'), texto('Coluna'), texto('Pct'));
                var local = $('<select data-prop="LocalRender"></select>');
                $.each(self.locais, function (j, nome) { local.append($('<option></option>').val(nome).text(nome)); });
                tr.append($('<td></td>').append(local.val(linha.LocalRender)), marca('Invisivel'), marca('ApenasLeitura'));
                if (tabela === 'rib_Campos') tr.append(marca('Requerido'), marca('ExibeGrid'), texto('Classe'));
                tr.append($('<td></td>').append($('<button type="button">Eventos</button>').click(function () { self.AbrirEventos(linha); })));
                tr.find('[data-prop]').change(function () {
                    var prop = $(this).data('prop');
                    linha[prop] = $(this).is(':checkbox') ? $(this).is(':checked') : $(this).val();
                });
                t.append(tr);
            });
        });
    },

    Adicionar: function () {
        var tipo = $('#rib_NovoTipo option:selected'), id = $('#rib_NovoId').val();
        if (!id) { utils.ShowMessage('Informe o Id do objeto.', 'Atenção'); return; }
        this.linhas.push({ Tipo: 'NovoObjetoHtml', Id: id, Label: id, Linha: 0, Coluna: 0, Pct: 0, LocalRender: 'CadastroConteudo', IdTipoObjetoHtml: tipo.val(),
            tag: tipo.data('tag'), Eventos: [] });
        this.Desenhar();
    },

    // os eventos gravados do objeto (GetFuncoes) e os eventos que a tag aceita (GetEventos)
    AbrirEventos: function (linha) {
        var self = this;
        this.atual = linha;
        $('#rib_EventosDe').text(linha.Id);
        $('#rib_Eventos').show();
        $.getJSON(this.Url('GetEventos'), { tagHtml: linha.tag }, function (nomes) {
            $('#rib_NomeEvento').empty().append($.map(nomes, function (n) { return $('<option></option>').val(n).text(n); }));
        });
        if (linha.Tipo === 'NovoObjetoHtml' || linha.eventosCarregados) { this.ListarEventos(); return; }
        $.getJSON(this.Url('GetFuncoes'), { idFormulario: this.id, objetoId: linha.Id, tipoObjeto: linha.Tipo }, function (eventos) {
            linha.Eventos = self.Eventos(eventos);
            linha.eventosCarregados = true;
            self.ListarEventos();
        });
    },

    ListarEventos: function () {
        var self = this;
        $('#rib_ListaEventos').empty().append($.map(this.atual.Eventos, function (e) {
            return $('<li></li>').append($('<a href="#"></a>').text(e.NomeEvento).click(function () { self.CarregarEvento(e); return false; }));
        }));
        $('#rib_MetodoCliente').val('');
    },

    // um evento gravado vem do servidor (GetEvento); um ainda não gravado, da página
    CarregarEvento: function (evento) {
        $('#rib_NomeEvento').val(evento.NomeEvento);
        if (!evento.IdEvento) { $('#rib_MetodoCliente').val(evento.FuncaoJavascriptCliente); return; }
        $.getJSON(this.Url('GetEvento'), { eventoId: evento.IdEvento }, function (e) { $('#rib_MetodoCliente').val(e.MetodoCliente); });
    },

    InserirFuncao: function () {
        $.getJSON(this.Url('GetFuncao'), { funcaoId: $('#rib_IdFuncao').val() }, function (funcao) {
            if (!funcao) { utils.ShowMessage('Função não encontrada.', 'Atenção'); return; }
            $('#rib_MetodoCliente').val($('#rib_MetodoCliente').val() + funcao.ChamadaSistema);
        });
    },

    AplicarEvento: function () {
        var nome = $('#rib_NomeEvento').val(), lista = this.atual.Eventos;
        var evento = $.grep(lista, function (e) { return e.NomeEvento === nome; })[0];
        if (!evento) lista.push(evento = { IdEvento: 0, NomeEvento: nome });
        evento.FuncaoJavascriptCliente = $('#rib_MetodoCliente').val();
        this.ListarEventos();
    },

    Gravar: function () {
        var campos = $.map(this.linhas, function (l) {
            return { Id: l.Id, Tipo: l.Tipo, Label: l.Label, Classe: l.Classe || '', ConsultaRef: l.ConsultaRef, FormularioRef: l.FormularioRef, ParametrosRef: l.ParametrosRef,
                LocalRender: l.LocalRender, IdTipoObjetoHtml: l.IdTipoObjetoHtml, Linha: l.Linha || 0, Coluna: l.Coluna || 0, Pct: l.Pct || 0, TamanhoLinha: l.TamanhoLinha || 0,
                Invisivel: !!l.Invisivel, ApenasLeitura: !!l.ApenasLeitura, Requerido: !!l.Requerido, ExibeGrid: !!l.ExibeGrid,
                Eventos: l.Eventos.length > 0 ? l.Eventos : undefined };
        });
        $.ajax({ url: this.Url('SaveLayoutFormulario'), type: 'POST', contentType: 'application/json; charset=utf-8', error: utils.TratarErro,
            data: JSON.stringify({ formularioId: this.id, campos: campos, eventosFormulario: this.eventosFormulario.Eventos, validacoes: [] }),
            success: function (r) { utils.ShowMessage(r.Mensagem, r.Sucesso ? 'Editor de formulários' : 'Atenção'); } });
    }
};
