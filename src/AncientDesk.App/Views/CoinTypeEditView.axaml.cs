using Avalonia.Controls;

namespace AncientDesk.App.Views;

/// <summary>
/// Vue detalhada de edicao do tipo. Centraliza
/// todos os campos do <c>CoinType</c> em seções (cartões): imagens,
/// identificação, descrição, anverso, reverso, referências e notas.
/// </summary>
public partial class CoinTypeEditView : UserControl
{
    /// <summary>
    /// Loads the compiled XAML; bindings are compiled against CoinTypeEditViewModel, so renamed
    /// properties fail at build.
    /// </summary>
    public CoinTypeEditView() => InitializeComponent();
}
