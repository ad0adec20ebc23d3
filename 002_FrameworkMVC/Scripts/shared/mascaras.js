// mascaras: formatos dos campos dos formulários (datas com calendário, decimais com vírgula, inteiros)
var mascaras = {
    Aplicar: function (contexto) {
        $('input.datepicker', contexto).datepicker({ dateFormat: 'dd/mm/yy', dayNamesMin: ['D', 'S', 'T', 'Q', 'Q', 'S', 'S'],
            monthNames: ['Janeiro', 'Fevereiro', 'Março', 'Abril', 'Maio', 'Junho', 'Julho', 'Agosto', 'Setembro', 'Outubro', 'Novembro', 'Dezembro'] });
        $('input.money', contexto).off('blur.mascara').on('blur.mascara', function () { $(this).val(mascaras.Decimal($(this).val(), $(this).attr('decimal'))); });
        $('input.numero', contexto).off('keyup.mascara').on('keyup.mascara', function () { $(this).val($(this).val().replace(/[^0-9-]/g, '')); });
    },

    // "1234.5" ou "1.234,5" com 2 casas: "1.234,50"
    Decimal: function (valor, casas) {
        if (valor === null || valor === undefined || $.trim(String(valor)) === '') return '';
        var texto = String(valor);
        var numero = parseFloat(texto.indexOf(',') >= 0 ? texto.replace(/\./g, '').replace(',', '.') : texto);
        if (isNaN(numero)) return '';
        var partes = numero.toFixed(parseInt(casas || 2, 10)).split('.');
        partes[0] = partes[0].replace(/\B(?=(\d{3})+(?!\d))/g, '.');
        return partes.join(',');
    }
};
