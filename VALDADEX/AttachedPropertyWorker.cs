using System;
using System.ComponentModel;
using System.Windows;

namespace VALDADEX
{
    /// <summary>
    /// 添付プロパティ用ワーカー処理のベースクラスを表します。
    /// </summary>
    public abstract class AttachedPropertyWorker : DisposableObject
    {
        /// <summary>
        /// 添付プロパティへワーカーのインスタンスを設定します。
        /// </summary>
        /// <typeparam name="TWorker">
        /// ワーカーの型を指定します。
        /// </typeparam>
        /// <param name="fwElement">
        /// 添付プロパティを設定する <see cref="FrameworkElement"/> を指定します。
        /// </param>
        /// <param name="boundProperty">
        /// 添付プロパティとして登録されている <see cref="DependencyProperty"/> を指定します。
        /// </param>
        /// <returns>
        /// 設定したワーカーのインスタンスを返します。
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// fwElem is a null reference.
        /// </exception>
        public static TWorker SetWorker<TWorker>(FrameworkElement fwElement, DependencyProperty boundProperty)
            where TWorker : AttachedPropertyWorker, new()
        {
            // The new worker is attached at once; Attach throws ArgumentNullException for a null
            // element.
            TWorker worker = new TWorker();
            worker.Attach(fwElement, boundProperty);
            return worker;
        }

        /// <summary>
        /// <see cref="AttachedPropertyWorker"/> 抽象クラスの新しいインスタンスを初期化します。
        /// </summary>
        protected AttachedPropertyWorker()
            : base()
        { }

        /// <summary>
        /// 添付プロパティの設定先である <see cref="FrameworkElement"/> を取得または設定します。
        /// </summary>
        protected FrameworkElement AttachedElement { get; set; }

        /// <summary>
        /// 添付プロパティとして登録されている <see cref="DependencyProperty"/> を取得または設定します。
        /// </summary>
        protected DependencyProperty BoundProperty { get; set; }

        /// <summary>
        /// 添付プロパティの設定先のウィンドウがもつ Closed イベントで Dispose メソッドを呼び出すかどうかの状態を取得します。
        /// </summary>
        protected bool DisposeWhenClosed { get; private set; }

        /// <summary>
        /// 添付プロパティにワーカーが設定されているかどうかを表す状態を取得します。
        /// true である場合、設定されています。
        /// </summary>
        protected bool NowAttached { get; private set; }

        /// <summary>
        /// 添付プロパティにワーカーを設定します。
        /// </summary>
        /// <param name="fwElem">
        /// 添付プロパティを設定する <see cref="FrameworkElement"/> を指定します。
        /// null は指定できません。
        /// </param>
        /// <param name="boundProperty">
        /// 添付プロパティとして登録されている <see cref="DependencyProperty"/> を指定します。
        /// null は指定できません。
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// fwElem is a null reference.
        /// </exception>
        protected void Attach(FrameworkElement fwElement, DependencyProperty boundProperty)
        {
            if (fwElement == null)
                throw new ArgumentNullException("fwElement");

            // Loaded and Unloaded are hooked before the IsLoaded check, so a late attach still
            // runs the loaded logic once.
            fwElement.Loaded += this.AttachedElement_Loaded;

            fwElement.Unloaded += this.AttachedElement_Unloaded;

            // These are stored before the early Loaded call below, which reads AttachedElement.
            this.AttachedElement = fwElement;
            this.BoundProperty = boundProperty;

            // UserControl が ResourceDictionary を参照し、
            // UserControl のインクルード元の親要素が既にロード済の場合
            // UserControl.Loaded イベントではインクルード元の親要素の Loaded イベントは発生しないので UserControl.P:IsLoaded で判断する
            if (fwElement.IsLoaded && fwElement.GetValue(boundProperty) == null)
                this.AttachedElement_Loaded(fwElement, new RoutedEventArgs());

            // 添付プロパティに値が登録されているプロパティを指定した場合
            if (this.BoundProperty != null)
            {
                // Storing the worker in the property ties its life to that value; the change watch
                // below disposes it or unhooks its handlers when the value is replaced.
                fwElement.SetValue(boundProperty, this);
                this.NowAttached = true;
                DependencyPropertyDescriptor.FromProperty(boundProperty, AttachedElement.GetType())
                                            .AddValueChanged(this.AttachedElement, this.OnBoundPropertyChanged);
            }

            // Subclasses hook their events here, after AttachedElement is set.
            this.OnWorkerSet();
        }

        /// <summary>
        /// <see cref="Attach"/> メソッドで添付プロパティにワーカーのインスタンスが設定された後に呼び出されます。
        /// </summary>
        protected virtual void OnWorkerSet()
        { }

        /// <summary>
        /// <see cref="AttachedElement"/> が Loaded を検知した際の処理を行います。
        /// </summary>
        /// <param name="e">
        /// Loaded イベント 発生時のイベントデータを指定します。
        /// </param>
        protected virtual void OnAttachedElementLoaded(RoutedEventArgs e)
        { }

        /// <summary>
        /// <see cref="AttachedElement"/> が Unloaded を検知した際の処理を行います。
        /// </summary>
        /// <param name="e">
        /// Unloaded イベント 発生時のイベントデータを指定します。
        /// </param>
        protected virtual void OnAttachedElementUnloaded(RoutedEventArgs e)
        { }

        /// <summary>
        /// Dispose パターンを実装する場合に呼び出されます。
        /// </summary>
        /// <param name="disposing">
        /// マネージ リソースとアンマネージ リソースの両方を解放する場合は true 、
        /// アンマネージ リソースだけを解放する場合は false を指定します。
        /// </param>
        protected override void OnDispose(bool disposing)
        {
            // Repeated Dispose calls stop here, before the element or property is touched again.
            if (this.IsDisposed)
                return;

            if (disposing)
            {
                if (this.AttachedElement != null)
                {
                    // 添付プロパティが指定されている場合、添付プロパティ変更通知登録解除
                    if (this.BoundProperty != null)
                        DependencyPropertyDescriptor.FromProperty(BoundProperty, this.AttachedElement.GetType())
                                                    .RemoveValueChanged(this.AttachedElement,
                                                                        this.OnBoundPropertyChanged);

                    // 添付プロパティに自分のインスタンスが設定されていた場合、null に戻す
                    object value = this.AttachedElement.GetValue(this.BoundProperty);
                    // Only clears the property when it still holds this instance, so a newer
                    // worker set meanwhile is left in place.
                    if (value != null && value == this)
                        this.AttachedElement.SetValue(this.BoundProperty, null);

                    this.AttachedElement.Loaded -= this.AttachedElement_Loaded;
                    this.AttachedElement.Unloaded -= this.AttachedElement_Unloaded;

                    this.AttachedElement = null;
                }

                this.BoundProperty = null;
            }

            this.NowAttached = false;
            this.DisposeWhenClosed = false;

            // The base call sets IsDisposed; it comes last so the checks above still see the
            // worker as live.
            base.OnDispose(disposing);
        }

        /// <summary>
        /// PropertyChanged を検知した際の処理を行います。
        /// </summary>
        /// <param name="sender">
        /// イベント発生元を指定します。
        /// </param>
        /// <param name="e">
        /// イベント発生時のイベントデータを指定します。
        /// </param>
        private void OnBoundPropertyChanged(object sender, EventArgs e)
        {
            FrameworkElement fwElement = sender as FrameworkElement;
            object value = fwElement.GetValue(this.BoundProperty);
            // A different or null value means this worker was replaced or removed. It is disposed
            // at once unless a window Closed hook is pending, in which case only the element
            // handlers are dropped and disposal waits for Closed.
            if (value == null || value != this)
            {
                this.NowAttached = false;
                if (this.DisposeWhenClosed)
                {
                    fwElement.Loaded -= this.AttachedElement_Loaded;
                    fwElement.Unloaded -= this.AttachedElement_Unloaded;
                }
                else
                    this.Dispose();
            }
            else
            {
                // The same instance set again re-hooks Loaded and Unloaded so load tracking
                // resumes.
                this.NowAttached = true;
                fwElement.Loaded += this.AttachedElement_Loaded;
                fwElement.Unloaded += this.AttachedElement_Unloaded;
            }
        }

        /// <summary>
        /// <see cref="AttachedElement"/> の Loaded が発生した際の処理を行います。
        /// </summary>
        /// <param name="sender">
        /// イベント発生元を指定します。
        /// </param>
        /// <param name="e">
        /// Loaded イベント 発生時のイベントデータを指定します。
        /// </param>
        private void AttachedElement_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooked first so each Loaded is handled once; the property change watch re-hooks it
            // when needed.
            this.AttachedElement.Loaded -= this.AttachedElement_Loaded;

            // UserControl.Loaded で UserControl.P:IsLoaded が true でも
            // UserControl のインクルード元の親要素が ResourceDictionary の場合
            // Window.GetWindow メソッドで null が戻り値になってしまう
            // そのため、UserControl のインクルード元の親要素が Loaded になった際にも Window.GetWindow メソッドを呼び出す
            Window ownerWindow = Window.GetWindow(this.AttachedElement);
            if (ownerWindow != null)
            {
                ownerWindow.Closed += this.OwnerWindow_Closed;
                // Marks that disposal is now owned by the window's Closed event, not by the
                // property change.
                this.DisposeWhenClosed = true;
            }

            this.OnAttachedElementLoaded(e);
        }

        /// <summary>
        /// <see cref="AttachedElement"/> の Unloaded が発生した際の処理を行います。
        /// </summary>
        /// <param name="sender">
        /// イベント発生元を指定します。
        /// </param>
        /// <param name="e">
        /// Unloaded イベント 発生時のイベントデータを指定します。
        /// </param>
        private void AttachedElement_Unloaded(object sender, RoutedEventArgs e)
        {
            this.AttachedElement.Unloaded -= this.AttachedElement_Unloaded;

            // Window.GetWindow may already return null here; then the Closed hook and
            // DisposeWhenClosed stay as they were.
            Window ownerWindow = Window.GetWindow(this.AttachedElement);
            if (ownerWindow != null)
            {
                ownerWindow.Closed -= this.OwnerWindow_Closed;
                this.DisposeWhenClosed = false;
            }

            this.OnAttachedElementUnloaded(e);
        }

        /// <summary>
        /// <see cref="AttachedElement"/> が配置されているウィンドウが Closed したら、
        /// 自動で Dispose メソッドを呼び出すようにします。
        /// </summary>
        /// <param name="sender">
        /// イベント発生元を指定します。
        /// </param>
        /// <param name="e">
        /// イベント発生時のイベントデータを指定します。
        /// </param>
        private void OwnerWindow_Closed(object sender, EventArgs e)
        {
            // Unhooked before disposing so a closed window holds no reference to this worker.
            Window ownerWindow = sender as Window;
            if (ownerWindow != null)
                ownerWindow.Closed -= this.OwnerWindow_Closed;

            this.Dispose();
        }

    }
}
