/*
 * Holds a file or folder's custom properties as a string-keyed dictionary that can be filled from
 * a local custom-data store and written back to it. TrySaveAsync reconciles the store with the
 * dictionary: it first removes store keys no longer in the dictionary, then adds or updates every
 * key the dictionary holds. Each delete or save becomes a PropertyChangeEventArgs passed to
 * OnPropertyChangedAsync, which logs failures and raises PropertyChanged with the engine as
 * sender.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace GalsaZa.FileSystem
{
    internal class PropertyDictionary : Dictionary<string, object>, IPropertiesDictionary
    {
        public event PropertyChangeEventHandler PropertyChanged;

        public ICustomData Raw { get { return raw; } }
        readonly ICustomData raw;
        /// <summary>
        /// Overlay file or folder custom metadata. 
        /// </summary>
        public IMetadata Metadata { get { return metadata; } }
        readonly IMetadata metadata;
        /// <summary>
        /// Starts with an empty dictionary and a null Raw; only Metadata is set.
        /// </summary>
        public PropertyDictionary(IMetadata metadata)
        {
            this.metadata = metadata;

        }

        /// <summary>
        /// Copies the values of the local storage's custom data, which stays available as <see cref="Raw"/>.
        /// </summary>
        public PropertyDictionary(ICustomData raw)
        {
            this.raw = raw;
            // With a null store the dictionary stays empty and Raw is null.
            if (raw == null) return;
            foreach (KeyValuePair<string, IDataItem> item in raw)
            {
                // Items whose value cannot be read are not copied, so a later TrySaveAsync against
                // the same store would treat those keys as deleted and remove them.
                if (item.Value.TryGetValue(out object value)) this[item.Key] = value;
            }
        }

        public virtual async Task TrySaveAsync(ICustomData localStorage, string userFileSystemPath, Engine engine, ILogger logger)
        {
            foreach (KeyValuePair<string, IDataItem> item in localStorage)
            {
                // Deleting properties.
                if (!ContainsKey(item.Key))
                {
                    // A successful remove reports Success with a count of 1, otherwise Failed; the
                    // event is raised in both cases.
                    bool isSuccess = localStorage.Remove(item.Key);
                    OperationResult result = isSuccess ? new OperationResult(OperationStatus.Success, 1) : new OperationResult(OperationStatus.Failed);
                    PropertyChangeEventArgs ea = new PropertyChangeEventArgs()
                    {
                        Result = result,
                        Operation = PropertyOperation.Delete,
                        Key = item.Key,
                        DataItem = item.Value,
                        Path = userFileSystemPath,
                        Metadata = Metadata
                    };

                    await OnPropertyChangedAsync(engine, ea, logger);
                }
            }

            // Saving properties.
            foreach (KeyValuePair<string, object> pair in this)
            {
                // Starts as Failed so that, if AddOrUpdateAsync throws, the event raised in
                // finally carries the failure and its exception.
                OperationResult result = new OperationResult(OperationStatus.Failed);

                IDataItem localStorageItem = null;
                try
                {
                    // The inner catch records the exception instead of rethrowing, so the loop
                    // goes on to the next key after a failed save.
                    try
                    {
                        localStorageItem = await localStorage.AddOrUpdateAsync(pair.Key, pair.Value);

                        result.SetSucess(1);
                    }
                    catch (Exception ex)
                    {
                        result.SetException(ex);
                    }
                }
                finally
                {
                    // Raised for every key whatever the outcome; DataItem stays null when the save
                    // failed.
                    PropertyChangeEventArgs ea = new FileSystem.PropertyChangeEventArgs()
                    {
                        Result = result,
                        Operation = PropertyOperation.Save,
                        Key = pair.Key,
                        DataItem = localStorageItem,
                        Value = pair.Value,
                        Path = userFileSystemPath,
                        Metadata = Metadata
                    };
                    await OnPropertyChangedAsync(engine, ea, logger);
                }
            }
        }

        /// <summary>
        /// Called immediately after a property is changed.
        /// </summary>
        /// <param name="engine">File system synchronization engine.</param>
        /// <param name="e">Property change event arguments.</param>
        /// <param name="logger"> Logger to report the progress and errors to.</param>
        /// <returns>Returns <see cref="Task{TResult}"/> object, containing the result of the operation.</returns>
        public virtual async Task<OperationResult> OnPropertyChangedAsync(Engine engine, PropertyChangeEventArgs e, ILogger logger)
        {
            OperationResult result = new OperationResult(OperationStatus.Success, 0);
            try
            {
                // Failed operations are logged here but are still passed on to subscribers.
                if (!e.Result.IsSuccess)
                {
                    logger.LogError($"Operation {e.Operation}, key: {e.Key}", e.Path);
                }
                // An exception thrown by a subscriber is caught below, logged and returned in the
                // result rather than propagated, so TrySaveAsync keeps processing.
                PropertyChanged?.Invoke(engine, e);
                return result.SetSucess(0);
            }
            catch (Exception ex)
            {
                result.SetException(ex);
                logger.LogError("Error in PropertyDictionary.OnPropertyChangedAsync", e?.Path, null, ex);
            }
            return result;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            if (base.TryGetValue(key, out object val))
            {
                // Returns false only for a missing key; a stored value of another type makes the
                // cast throw.
                value = (T)val;
                return true;
            }
            else
            {
                value = default;
                return false;
            }
        }

        public T GetValue<T>(string key)
        {
            // Throws if the key is missing or the stored value cannot be cast to T.
            return (T)this[key];
        }
    }
}
