/*
 * A WebView subclass that keeps the cookies of the last navigation and raises its own navigating,
 * navigated and link-click events. The members here only store values and forward them, so the
 * events fire only when other code calls OnNavigating, OnNavigated or LinkClickedChanged.
 */
using System;
using System.Net;

using Xamarin.Forms;

namespace jalriVan.Models
{
    //クッキーを利用したWebViewクラス
    public class CookieWebView : WebView
    {
        /// <summary>
        /// OnNavigated replaces this on each navigation, so it holds the cookies of the last one
        /// and is null before the first.
        /// </summary>
        public CookieCollection Cookies { get; protected set; }

        /// <summary>
        /// Hides WebView's own Navigated event, so handlers attached through a CookieWebView
        /// reference get the cookie-aware arguments.
        /// </summary>
        public event WebViewNavigatedHandler Navigated;

        /// <summary>
        /// Bindable property with an empty string as its default.
        /// </summary>
        public static readonly BindableProperty NavigationUrlProperty = BindableProperty.Create("NavigationUrl", typeof(string), typeof(CookieWebView), string.Empty);
        public string NavigationUrl
        {
            get
            {
                return (string)GetValue(NavigationUrlProperty);
            }
            set
            {
                SetValue(NavigationUrlProperty, value);
            }
        }

        public event EventHandler LinkClicked;

        public void LinkClickedChanged()
        {
            LinkClicked?.Invoke(this, new EventArgs());
        }

        public virtual void OnNavigated(CookieNavigatedEventArgs args)
        {
            // Cookies are stored before the handlers run, so a handler reading Cookies sees the
            // values from this navigation.
            Cookies = args.Cookies;
            Navigated?.Invoke(this, args);
        }

        public event WebViewNavigatingHandler Navigating;

        public virtual void OnNavigating(CookieNavigationEventArgs args)
        {
            Navigating?.Invoke(this, args);
        }
    }

    public class CookieNavigationEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// Adds the cookies and the navigation mode to the URL carried by the navigating arguments.
    /// </summary>
    public class CookieNavigatedEventArgs : CookieNavigationEventArgs
    {
        public CookieCollection Cookies { get; set; }

        public CookieNavigationMode NavigationMode { get; set; }
    }

    public class ClickEventArgs : EventArgs
    {
        public string Element { get; set; }
    }

}
