/*
 * Wraps an ordinary Binding so that its target is refreshed whenever the LocalizeDictionary
 * culture changes, which makes converters on the binding run again with the new culture.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;

namespace Selmedex.ViewModels.Converters
{
    public class LocalBindingExtension : MarkupExtension
    {
        private readonly Binding inner;

        public LocalBindingExtension()
        {
            inner = new Binding();
        }

        public LocalBindingExtension(PropertyPath path)
        {
            inner = new Binding();
            Path = path;
        }

        public IValueConverter Converter
        {
            get => inner.Converter;
            set => inner.Converter = value;
        }

        public PropertyPath Path
        {
            get => inner.Path;
            set => inner.Path = value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (inner.ProvideValue(serviceProvider) is BindingExpressionBase be)
            {
                // The static LocalizeDictionary keeps only a weak reference to the expression, so
                // the subscription does not keep the bound element alive. Once the expression has
                // been collected, the handler removes itself on the next Culture change.
                var weakRef = new System.WeakReference<BindingExpressionBase>(be);
                // Declared as null first so the lambda can refer to itself when unsubscribing.
                PropertyChangedEventHandler handler = null;
                handler = (o, e) =>
                {
                    if (e.PropertyName == "Culture")
                    {
                        if (weakRef.TryGetTarget(out var wbe))
                        {
                            wbe.UpdateTarget();
                        }
                        else
                        {
                            LocalizeDictionary.Instance.PropertyChanged -= handler;
                        }
                    }
                };
                LocalizeDictionary.Instance.PropertyChanged += handler;

                return be;
            }

            // When the inner binding gives no binding expression, the extension itself is
            // returned.
            return this;
        }
    }
}
