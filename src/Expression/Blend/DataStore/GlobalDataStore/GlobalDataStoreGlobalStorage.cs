/*
 * Process-wide holder of the IsFlorid setting that pushes change notifications to each registered
 * GlobalDataStore that is still alive. Stores are held through weak references, so registering one
 * does not keep it in memory. Writes go through AssignementAllowed, which blocks them while
 * Loading is true and the registrar list is not empty.
 */
using System;
using System.Collections.Generic;

namespace Expression.Blend.DataStore.GlobalDataStore
{
    public class GlobalDataStoreGlobalStorage
    {
        #region スレッドセーフシングルトン
        /// <summary>
        /// Created when the type is first initialized. It is a public field, so code outside this
        /// class can replace the instance.
        /// </summary>
        public static GlobalDataStoreGlobalStorage Singleton = new GlobalDataStoreGlobalStorage();
        #endregion

        public bool Loading { get; set; }

        /// <summary>
        /// Entries for stores that have been collected stay in the list and are skipped by the
        /// IsAlive check. They still count toward registrar.Count in AssignementAllowed.
        /// </summary>
        List<WeakReference> registrar = new List<WeakReference>();
        /// <summary>
        /// 登録者リスト
        /// </summary>
        public void Register(GlobalDataStore dataStore)
        {
            //弱い参照で待つ
            //イベントの通知はSetの際に行う
            registrar.Add(new WeakReference(dataStore));
        }

        #region イベントトリガ
        /// <summary>
        /// Called by the IsFlorid setter with the property name after the value has actually
        /// changed.
        /// </summary>
        public void OnPropertyChanged(string property)
        {
            // Execute the OnPropertyChanged for all the managed objects
            foreach (WeakReference refer in registrar)
            {
                if (refer.IsAlive)
                {
                    GlobalDataStore storer = (GlobalDataStore)refer.Target;
                    storer.FirePropertyChanged(property);
                }               
            }
        }
        #endregion
        
        /// <summary>
        /// Examples: Loading true with two registered entries gives false, so writes are ignored;
        /// Loading true with none gives true; Loading false always gives true.
        /// </summary>
        public bool AssignementAllowed
        {
            get 
            {
                //初期化成功時、登録者がいないとき
                if ((Loading == true) && (registrar.Count > 0))
                {
                    //初期化中、登録者が一つでも存在する場合だけは後から変更できない
                    return false;
                }
                else
                {
                    //初期化失敗時
                    //または、初期化中に登録者が一つも存在しない場合は値を更新できる
                    return true;
                }
            }
        }

        private bool _IsFlorid = false;
        public bool IsFlorid
        {
            get { return _IsFlorid; }
            set
            {                
                if (AssignementAllowed == false)
                {
                    return;
                }
                else
                {
                    // Assigning the current value again raises no notification.
                    if (_IsFlorid != value)
                    {
                        _IsFlorid = value;
                        this.OnPropertyChanged("IsFlorid");
                    }
                }
            }
        }
    }
}
