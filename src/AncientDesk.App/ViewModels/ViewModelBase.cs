/*
 * Abstract root of the view models, inheriting property-change notification from ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AncientDesk.App.ViewModels;

public abstract class ViewModelBase : ObservableObject;
