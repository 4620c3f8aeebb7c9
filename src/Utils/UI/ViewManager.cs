/*
 * Tracks which navigation views are open and passes navigation events to them until one reports
 * that it handled the event. The views live in two static collections shared by every caller: a
 * stack of views shown in order and a duplicate-free list of views that stay registered.
 * RunNavigationEvent walks copies of both collections, so a handler can add or remove views while
 * the event is being delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils.UI {
    public class ViewManager {
        private static Stack<IView> ShowingViews = new Stack<IView>();
        private static IList<IView> PersistViews = new List<IView>();

        public static void PushView(IView view) {
            ShowingViews.Push(view);
        }

        /// <summary>
        /// Stack&lt;T&gt;.Pop and Peek throw InvalidOperationException when no view is showing.
        /// </summary>
        public static IView PopView() {
            return ShowingViews.Pop();
        }

        public static IView PeekView() {
            return ShowingViews.Peek();
        }

        public static void RemoveView(IView view) {
            // Every copy of the view is removed. Enumerating a stack yields items top first, so
            // Reverse is needed to rebuild it in the same order: top A, B, C minus B gives A, C,
            // reversed to C, A, and pushing those puts A back on top.
            ShowingViews = new Stack<IView>(ShowingViews.Where(a => a != view).Reverse());
        }

        public static bool ExistPersistView(IView view) {
            return PersistViews.Contains(view);
        }

        /// <summary>
        /// Duplicates are ignored, so one view never gets the same event twice from the persist
        /// list.
        /// </summary>
        public static void AddPersistView(IView view) {
            if (!ExistPersistView(view)) {
                PersistViews.Add(view);
            }
        }

        public static void RemovePersistView(IView view) {
            PersistViews.Remove(view);
        }

        /// <summary>
        /// 触发事件
        /// </summary>
        /// <param name="navigationEvent"></param>
        /// <returns>事件是否被处理</returns>
        public static bool RunNavigationEvent(NavigationEvent navigationEvent) {
            { // the order is important, showing views first, and then persist views
                // Reverse then re-push makes a copy with the same order, so the most recently
                // pushed view is asked first. The copy stays stable even if a handler changes
                // ShowingViews.
                var views = new Stack<IView>(ShowingViews.Reverse());
                foreach (var view in views) {
                    try {
                        var handled = view.OnEvent(navigationEvent);
                        if (handled) {
                            // the event was handled already
                            return true;
                        }
                    } catch (Exception e) {
                        // A throwing view is logged and skipped, and the event moves on to the
                        // next view.
                        Debug.LogError(e);
                    }
                }
            }
            {
                var views = new List<IView>(PersistViews);
                foreach (var view in views) {
                    try {
                        var handled = view.OnEvent(navigationEvent);
                        if (handled)
                            return true; //the event was handled already
                    } catch (Exception e) {
                        Debug.LogError(e);
                    }
                }
            }
            return false;
        }
    }
}
