using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Com.Galnobex.Common.Behaviors;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.DtAppCore.Interfaces.ViewModel;
using Com.Galnobex.DtAppCore.Selectors;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace Com.Galnobex.DtAppCore.Controls;

/// <summary>
/// Borderless, topmost window on one screen that shows the messages of its view model's stack, each
/// with its buttons. The view model sizes the window around <see cref="MessageBorder"/> and shows it;
/// the content stays hidden until <see cref="Ready"/>.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "UI Related")]
public sealed class OverlayWindow : Window
{
   private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

   private readonly Grid _root = new() { Opacity = 0 };
   private readonly StackPanel _messages = new() { Spacing = 24 };
   private readonly ButtonDataTemplateSelector _buttonSelector = new()
   {
      Normal = ButtonTemplate(string.Empty),
      Accent = ButtonTemplate(" Style=\"{StaticResource AccentButtonStyle}\"")
   };
   private MessageBoxParameters[] _shown = [];

   public OverlayWindow(IOverlayWindowViewModel viewModel)
   {
      ViewModel = viewModel;

      if (AppWindow.Presenter is OverlappedPresenter op)
      {
         op.SetBorderAndTitleBar(false, false);
         op.IsAlwaysOnTop = true;
      }

      // Full-screen messages sit on the captured screen image; otherwise the window fits the border.
      _root.Children.Add(new Image { Source = ViewModel.BackgroundImage, Stretch = Stretch.Fill });
      MessageBorder = new Border
      {
         Child = _messages,
         Padding = new Thickness(24),
         MaxWidth = 640,
         HorizontalAlignment = HorizontalAlignment.Center,
         VerticalAlignment = VerticalAlignment.Center,
         Background = Application.Current.Resources.TryGetValue("ApplicationPageBackgroundThemeBrush", out var bg) ? bg as Brush : null
      };
      _root.Children.Add(MessageBorder);
      Content = _root;

      ((INotifyCollectionChanged)ViewModel.MessageStack.Messages).CollectionChanged += (_, _) => ShowMessages();
      ShowMessages();

      // Only the message manager may close the window, through AllowClose.
      Closed += (_, e) =>
      {
         e.Handled = !ViewModel.OnClose();
         if (!e.Handled)
            _shown.ForEach(m => m.PropertyChanged -= OnMessageChanged);
      };

      // The view model hooks the border's size and sizes the window.
      ViewModel.WindowReference = this;
   }

   public IOverlayWindowViewModel ViewModel { get; }

   /// <summary>
   /// The border around the messages; its size is the content size.
   /// </summary>
   public Border MessageBorder { get; }

   /// <summary>
   /// Shows the content once the window has its size and place.
   /// </summary>
   public void Ready() => _root.Opacity = 1;

   /// <summary>
   /// Rebuilds the message views; a change to the stack or to any shown message comes here.
   /// </summary>
   private void ShowMessages()
   {
      _shown.ForEach(m => m.PropertyChanged -= OnMessageChanged);
      _shown = ViewModel.MessageStack.Messages.OfType<MessageBoxParameters>().ToArray();
      _messages.Children.Clear();
      foreach (var m in _shown)
      {
         m.PropertyChanged += OnMessageChanged;
         _messages.Children.Add(CreateMessageView(m));
      }
   }

   private void OnMessageChanged(object? sender, PropertyChangedEventArgs e) => ShowMessages();

   private StackPanel CreateMessageView(MessageBoxParameters m)
   {
      var view = new StackPanel { Spacing = 8 };
      view.Children.Add(new TextBlock
      {
         Text = m.Title,
         FontSize = 20,
         FontWeight = FontWeights.SemiBold,
         TextWrapping = TextWrapping.Wrap,
         Visibility = m.Title.HasValue() ? Visibility.Visible : Visibility.Collapsed
      });
      view.Children.Add(new TextBlock { Text = m.Message, TextWrapping = TextWrapping.Wrap });
      view.Children.Add(new TextBlock { Text = m.SubMessage, TextWrapping = TextWrapping.Wrap, Visibility = m.SubMessageVisibility });

      // The responder line (or countdown) mixes bold and regular runs.
      var responders = new TextBlock { TextWrapping = TextWrapping.Wrap, Visibility = m.SubSubMessageVisibility };
      var styled = new StyledTextBehavior();
      styled.Attach(responders);
      styled.StringItems = m.SubSubMessageItems;
      view.Children.Add(responders);

      var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
      foreach (var btn in m.VisibleButtons)
      {
         var b = (Button)_buttonSelector.SelectTemplate(btn).LoadContent();
         b.Content = btn.Text;
         b.Click += (_, _) => ViewModel.OnButtonPressed(m, btn);
         buttons.Children.Add(b);
      }
      view.Children.Add(buttons);
      return view;
   }

   private static DataTemplate ButtonTemplate(string attributes) =>
      (DataTemplate)XamlReader.Load($"<DataTemplate xmlns=\"{XamlNs}\"><Button MinWidth=\"120\"{attributes} /></DataTemplate>");
}
