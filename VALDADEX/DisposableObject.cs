using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace VALDADEX
{
    /// <summary>
    /// 一時的なリソースの解放をサポートするオブジェクトのベースクラスを表します。
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "VALDADEX")]
    public abstract class DisposableObject : IDisposable
    {
        /// <summary>
        /// <see cref="DisposableObject"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DisposableObject()
        { }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~DisposableObject()
        {
            // Finalizer path passes false, so only the base IsDisposed flag changes and no element
            // is touched; exceptions are dropped so the finalizer thread never throws.
            try
            {
                OnDispose(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// オブジェクトが破棄済であるかどうかを判定する値を取得します。
        /// </summary>
        [XmlIgnore]
        [DataMember(IsRequired = false)]
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// このオブジェクトが使用しているアンマネージ リソースを解放し、マネージ リソースを解放します。
        /// </summary>
        public void Dispose()
        {
            // Exceptions from OnDispose are swallowed, so a failing override still reaches
            // SuppressFinalize and Dispose itself never throws.
            try
            {
                OnDispose(true);
            }
            catch (Exception)
            {
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose パターンを実装する場合に呼び出されます。
        /// </summary>
        /// <param name="disposing">
        /// マネージ リソースとアンマネージ リソースの両方を解放する場合は true 、
        /// アンマネージ リソースだけを解放する場合は false を指定します。
        /// </param>
        protected virtual void OnDispose(bool disposing)
        {
            if (this.IsDisposed)
                return;

            // Overrides must call this last; their own IsDisposed checks rely on it staying false
            // until cleanup ends.
            this.IsDisposed = true;
        }
    }
}
