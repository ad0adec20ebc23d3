// tema das grids jqWidgets do framework
function getTheme() {
    return 'fresh';
}
