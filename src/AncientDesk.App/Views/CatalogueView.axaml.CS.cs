/*
 * Builds parts of the CatalogueView visual tree at run time: three factories each return a new
 * converter, and Build_4 assembles a Panel holding two overlapping TextBlocks that show the same
 * bound text, one bold in the accent brush and one plain. Their visibility is bound to one value
 * and to its negation, so for a true or false value exactly one of them shows. Every factory first
 * calls CreateContext, which combines the given service provider with the view's resource path and
 * attaches the root CatalogueView when the provider supplies one. XamlIlPopulate passes a view to
 * ho when it is set, and otherwise to hp.
 */
#pragma warning disable 1591

namespace AncientDesk.App.Views
{
    using System;
    using System.ComponentModel;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Markup.Xaml;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
    using Avalonia.Markup.Xaml.XamlIl.Runtime;
    using Avalonia.Media;
    using CompiledAvaloniaXaml;

    public partial class CatalogueView : Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_3
        {
            /// <summary>
            /// Each call creates a fresh converter, so no instance is shared between uses.
            /// </summary>
            public static object Build_1(IServiceProvider param)
            {
                CreateContext(param);
                return new AncientDesk.App.Converters.PathToBitmapConverter();
            }

            public static XamlIlContext.Context<CatalogueView> CreateContext(IServiceProvider param)
            {
                XamlIlContext.Context<CatalogueView> context =
                    new XamlIlContext.Context<CatalogueView>(param, new object[] { CompiledAvaloniaXaml.ez.ff.Singleton },
                        "avares://AncientDesk/Views/CatalogueView.axaml");
                // With a null provider, the context is still returned but has no RootObject.
                if (param != null)
                {
                    object rootProvider = param.GetService(typeof(IRootObjectProvider));
                    if (rootProvider != null)
                    {
                        rootProvider = ((IRootObjectProvider)rootProvider).RootObject;
                        // An explicit cast, so a root object of any type other than CatalogueView
                        // throws InvalidCastException here.
                        context.RootObject = (CatalogueView)rootProvider;
                    }
                }
                return context;
            }

            public static object Build_2(IServiceProvider param)
            {
                CreateContext(param);
                return new AncientDesk.App.Converters.EqualsConverter();
            }

            public static object Build_3(IServiceProvider param)
            {
                CreateContext(param);
                return new AncientDesk.App.Converters.EqualsToBrushConverter();
            }

            /// <summary>
            /// Each element follows the same order: BeginInit, attach to its parent, PushParent,
            /// apply bindings and values, PopParent, then EndInit, so children finish initialising
            /// before the panel does.
            /// </summary>
            public static object Build_4(IServiceProvider param)
            {
                XamlIlContext.Context<CatalogueView> context = CreateContext(param);
                Panel __root = new Panel();
                context.IntermediateRoot = __root;
                ((ISupportInitialize)__root).BeginInit();
                // Pushing the element lets markup extensions evaluated below see it as the current
                // parent.
                context.PushParent(__root);

                TextBlock accentText = new TextBlock();
                ((ISupportInitialize)accentText).BeginInit();
                __root.Children.Add(accentText);
                context.PushParent(accentText);

                CompiledBindingExtension accentTextBinding = new CompiledBindingExtension(
                    new CompiledBindingPathBuilder()
                        .Property(XamlIlHelpers.bjk(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build());
                // The target property tells the extension which property it serves; clearing it
                // right after keeps the next extension from seeing a stale target.
                context.ProvideTargetProperty = TextBlock.TextProperty;
                CompiledBinding accentTextValue = accentTextBinding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                ((AvaloniaObject)accentText).Bind((AvaloniaProperty)TextBlock.TextProperty, (BindingBase)accentTextValue);

                accentText.FontWeight = FontWeight.Bold;
                accentText.FontSize = 11d;

                // A dynamic resource lookup, so the foreground follows any later change to the
                // resource keyed "AccentBrush".
                DynamicResourceExtension accentBrush = new DynamicResourceExtension((object)"AccentBrush");
                context.ProvideTargetProperty = TextBlock.ForegroundProperty;
                BindingBase accentBrushValue = accentBrush.ProvideValue(context);
                context.ProvideTargetProperty = null;
                ((AvaloniaObject)accentText).Bind((AvaloniaProperty)TextBlock.ForegroundProperty, accentBrushValue);

                // The accent text is visible exactly when the value read through bjn is true.
                CompiledBindingExtension accentVisibleBinding = new CompiledBindingExtension(
                    new CompiledBindingPathBuilder()
                        .Property(XamlIlHelpers.bjn(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build());
                context.ProvideTargetProperty = Visual.IsVisibleProperty;
                CompiledBinding accentVisibleValue = accentVisibleBinding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                ((AvaloniaObject)accentText).Bind((AvaloniaProperty)Visual.IsVisibleProperty, (BindingBase)accentVisibleValue);

                context.PopParent();
                ((ISupportInitialize)accentText).EndInit();

                TextBlock plainText = new TextBlock();
                ((ISupportInitialize)plainText).BeginInit();
                __root.Children.Add(plainText);
                context.PushParent(plainText);

                // This uses the same property path as the accent text, so both blocks always carry
                // identical text.
                CompiledBindingExtension plainTextBinding = new CompiledBindingExtension(
                    new CompiledBindingPathBuilder()
                        .Property(XamlIlHelpers.bjk(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build());
                context.ProvideTargetProperty = TextBlock.TextProperty;
                CompiledBinding plainTextValue = plainTextBinding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                ((AvaloniaObject)plainText).Bind((AvaloniaProperty)TextBlock.TextProperty, (BindingBase)plainTextValue);

                // Not() inverts the value: if bjn yields true, the accent block shows and this one
                // hides; if it yields false, the reverse happens.
                CompiledBindingExtension plainVisibleBinding = new CompiledBindingExtension(
                    new CompiledBindingPathBuilder()
                        .Not()
                        .Property(XamlIlHelpers.bjn(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build());
                context.ProvideTargetProperty = Visual.IsVisibleProperty;
                CompiledBinding plainVisibleValue = plainVisibleBinding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                ((AvaloniaObject)plainText).Bind((AvaloniaProperty)Visual.IsVisibleProperty, (BindingBase)plainVisibleValue);

                context.PopParent();
                ((ISupportInitialize)plainText).EndInit();

                // The panel is popped and ended last, after both children are complete.
                context.PopParent();
                ((ISupportInitialize)__root).EndInit();
                return __root;
            }
        }

        private static void XamlIlPopulate(CatalogueView view)
        {
            // When ho is set, it alone handles the view, and the default path below is skipped.
            if (ho != null)
            {
                ho.Invoke(view);
                return;
            }
            // The fallback passes hp a new root service provider created with no parent provider.
            hp(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), view);
        }
    }
}
