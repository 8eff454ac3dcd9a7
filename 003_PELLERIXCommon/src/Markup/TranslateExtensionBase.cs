/*
 * Supplies a localized string from a markup extension and, when the target is a dependency
 * property of a FrameworkElement, registers the extension in a static list.
 * CurrentUILanguageChanged walks that list and writes a fresh GetLangString result into each
 * target. Targets are held weakly, so extensions whose element has been collected report false and
 * are dropped.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

namespace PELLERIX.Common.Markup
{
  public abstract class TranslateExtensionBase:MarkupExtension
  {
    #region members
      protected string _key;
      protected WeakReference<FrameworkElement> _targetElement;
      protected DependencyProperty _targetProperty;
    #endregion
      abstract protected string GetLangString();

      public override object ProvideValue(IServiceProvider serviceProvider)
      {
        var translate=(IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
        FrameworkElement frameworkElement=translate.TargetObject as FrameworkElement;
        if(frameworkElement!=null)
        {
          DependencyProperty property=translate.TargetProperty as DependencyProperty;
          if(property!=null)
          {
            // Weak reference keeps the static listener list from holding the element alive.
            _targetElement=new WeakReference<FrameworkElement>(frameworkElement);
            _targetProperty=property;
            TranslateListenerCollector.AddListener(this);
          }
        }
        // Returned even when nothing was registered, so other targets get the initial string but
        // no later updates.
        return GetLangString();
      }

      internal bool UpdateValue()
      {
        FrameworkElement target=null;
        if(_targetProperty!=null)
        {
          if(_targetElement!=null&&_targetElement.TryGetTarget(out target))
          {
            target.SetValue(_targetProperty,GetLangString());
          }
          else
          {
            // False only when a property was recorded but its element is gone.
            return false;
          }
        }
        return true;
      }
  }

  public static class TranslateListenerCollector
  {
      private static List<TranslateExtensionBase> _Listeners=new List<TranslateExtensionBase>();
      public static void CurrentUILanguageChanged()
      {
        // Removals are gathered first because changing _Listeners inside the foreach would throw.
        List<TranslateExtensionBase> deletes=new List<TranslateExtensionBase>();
        foreach(TranslateExtensionBase listener in _Listeners)
        {
          if(!listener.UpdateValue())
          {
            deletes.Add(listener);
          }
        }
        if(deletes.Count>0)
        {
          _Listeners.RemoveAll((a)=>deletes.Contains(a));
        }
      }

      public static void AddListener(TranslateExtensionBase listener)
      {
        _Listeners.Add(listener);
      }

      public static void RemoveListener(TranslateExtensionBase listener)
      {
        _Listeners.RemoveAll((a)=>a==listener);
      }
  }
}
