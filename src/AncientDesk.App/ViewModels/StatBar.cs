namespace AncientDesk.App.ViewModels;

/// <summary>Una barra de estadística: etiqueta visible, valor mostrado y porcentaje de relleno.</summary>
public record StatBar(string Label, string Value, double Percent);
