/*
 * Limits each WebClient to two running requests. Each public request method wraps the library call
 * in a start action and hands it to CallbackQueuesManager, keyed by the caller's response
 * callback. The manager starts the request at once if a slot is free, or else puts it in a
 * linked-list queue. When a response reports 100 percent, ResponseCallback removes the running
 * entry with that key, and RunNext starts waiting entries from the head. Pause parks every entry
 * in a saved list until Resume requeues and restarts them. HandleResponse raises events for 401
 * and 503.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CI.HttpClient;
using UnityEngine;

namespace Api.Web
{
    public class CallbackQueuesManager
    {
        /// <summary>
        /// Entries whose start action has been invoked; RunningCallbacks caps these at two.
        /// </summary>
        private readonly RunningCallbacks _runningCallbacks;
        /// <summary>
        /// Holds the entries taken by Pause until Resume puts them back into the queue.
        /// </summary>
        private readonly QueuedCallbackList _savedCallbacks;
        /// <summary>
        /// Waiting entries: Add appends, AddPriority inserts at the head, and RunNext takes from
        /// the head.
        /// </summary>
        private readonly QueuedCallbackLinkedList _callbackQueue;

        /// <summary>
        /// While true, add_to_running refuses everything, so new requests can only queue.
        /// </summary>
        private bool _paused;

        public CallbackQueuesManager()
        {
            _callbackQueue = new QueuedCallbackLinkedList();
            _runningCallbacks = new RunningCallbacks();
            _savedCallbacks = new QueuedCallbackList();
        }

        /// <summary>
        /// Save off the callbacks
        /// </summary>
        public void Pause()
        {
            _paused = true;
            // Running entries go first and waiting ones after, so order is kept. The running ones
            // are already in flight; once moved, their completions no longer find them, and Resume
            // invokes their start actions again.
            _savedCallbacks.MoveRange( _runningCallbacks );
            _savedCallbacks.MoveRange( _callbackQueue );
        }

        /// <summary>
        /// Quit them
        /// </summary>
        public void Abort()
        {
            // Clears only the queue and the running list. Saved entries and the paused flag
            // remain, so a later Resume still restarts what Pause saved.
            _callbackQueue.Clear();
            _runningCallbacks.Clear();
        }

        /// <summary>
        /// Run the Saved Callback List
        /// </summary>
        public void Resume()
        {
            // Requests queued while paused go after the saved ones, then all of them become the
            // wait queue in that order, and the saved list is emptied.
            _savedCallbacks.MoveRange( _callbackQueue );
            _callbackQueue.MoveRange( _savedCallbacks );

            // Starts entries from the queue head until two are running.
            _runningCallbacks.MoveRange( _callbackQueue );

            // Cleared only after the restart, so requests added during it go to the queue.
            _paused = false;
        }

        public void Cancel( object context )
        {
            // Removes only waiting entries, compared by reference. Only GetByteArray supplies a
            // Context, so passing null matches every other waiting request.
            _callbackQueue.RemoveAll( a => a.Context == context );
        }

        public void Add( QueuedCallback newCallback )
        {
            // Queued at the tail only when the manager is paused or no slot is free.
            if( !add_to_running( newCallback ) )
            {
                _callbackQueue.AddLast( newCallback );
            }
        }

        public void AddPriority( QueuedCallback newCallback )
        {
            if( !add_to_running( newCallback ) )
            {
                // An entry that can't start goes ahead of all waiting ones.
                _callbackQueue.AddFirst( newCallback );
            }
        }

        public bool Remove( Action<CI.HttpClient.HttpResponseMessage<byte[]>> callback )
        {
            // Matches RunningContext by reference against the caller's callback. Returns false if
            // Pause moved the entry away or it never ran.
            return _runningCallbacks.FindAndRemove( callback );
        }

        public bool Remove( Action<CI.HttpClient.HttpResponseMessage<string>> callback )
        {
            return _runningCallbacks.FindAndRemove( callback );
        }

        public void RunNext()
        {
            _runningCallbacks.MoveRange( _callbackQueue );
        }

        private bool add_to_running( QueuedCallback newCallback )
        {
            // When paused, ConfirmAdd is never reached. A true result means the running list took
            // the entry, so the caller must not queue it.
            return !_paused && _runningCallbacks.ConfirmAdd( newCallback );
        }
    }

    /// <summary>
    /// Pairs a start action with two keys. Context is matched by Cancel. RunningContext, the
    /// caller's response callback, is matched by FindAndRemove and is used for equality and
    /// hashing.
    /// </summary>
    public struct QueuedCallback
    {
        public readonly object Context;
        public readonly object RunningContext;
        public readonly Action Callback;

        public QueuedCallback( object context, object runningContext, Action callback )
        {
            this.Context = context;
            this.RunningContext = runningContext;
            this.Callback = callback;
        }

        public bool Equals( QueuedCallback other )
        {
            return this.RunningContext.Equals( other.RunningContext );
        }

        public override bool Equals( object other )
        {
            return other != null && this.RunningContext.Equals( other );
        }

        public override int GetHashCode()
        {
            return RunningContext.GetHashCode();
        }
    }

    public class QueuedCallbackLinkedList : LinkedList<QueuedCallback>
    {
        public void RemoveAll( Func<QueuedCallback, bool> predicate )
        {
            var current = base.First;

            while( current != null )
            {
                // Next is read before removal, because LinkedList.Remove detaches the node and
                // clears its Next.
                var nextNode = current.Next;

                if( predicate( current.Value ) )
                {
                    base.Remove( current );
                }

                current = nextNode;
            }
        }

        /// <summary>
        /// Appends the source items in order, then empties the source.
        /// </summary>
        public void MoveRange( ICollection<QueuedCallback> source )
        {
            foreach( var item in source )
            {
                base.AddLast( item );
            }

            source.Clear();
        }
    }

    public class QueuedCallbackList : List<QueuedCallback>
    {
        /// <summary>
        /// Used by Pause with both the running list and the queue.
        /// </summary>
        public void MoveRange( ICollection<QueuedCallback> source )
        {
            base.AddRange( source );
            source.Clear();
        }
    }

    public class RunningCallbacks : QueuedCallbackList
    {
        private const int MaxItems = 2;

        /// <summary>
        /// This overload is chosen when the queue is passed, so the cap holds. Example: with one
        /// entry running and the queue holding A, B and C, A is started and removed, then B is
        /// refused and the loop stops, leaving B and C in order.
        /// </summary>
        public void MoveRange( QueuedCallbackLinkedList source )
        {
            var current = source.First;

            while( current != null )
            {
                if( !ConfirmAdd( current.Value ) )
                {
                    break;
                }

                var nextNode = current.Next;
                source.Remove( current );
                current = nextNode;
            }
        }

        /// <summary>
        /// Returns true whenever a slot was free, even when Contains matched and nothing was added;
        /// callers drop the entry either way. The start action runs synchronously, so the HTTP call
        /// begins inside Add, Resume or RunNext.
        /// </summary>
        public bool ConfirmAdd( QueuedCallback newCallback )
        {
            if( base.Count < RunningCallbacks.MaxItems )
            {
                if( !Contains( newCallback ) )
                {
                    base.Add( newCallback );
                    newCallback.Callback.Invoke();
                }

                return true;
            }

            return false;
        }

        public bool FindAndRemove( object callback )
        {
            bool callbackExists = false;
            var index = -1;

            if( base.Count > 0 )
            {
                // Uses reference equality, not the struct's Equals, and removes only the first
                // match.
                index = base.FindIndex( x => x.RunningContext == callback );

                if( index > -1 )
                {
                    base.RemoveAt( index );
                    callbackExists = true;
                }
            }

            return callbackExists;
        }
    }

    /// <summary>
    /// An async request client that calls a specified host for GETs, POSTs, DELETEs, UPLOADing or DOWNLOADing.
    /// </summary>
    public class WebClient : CI.HttpClient.HttpClient
    {
        /// <summary>
        /// Each client has its own manager, so the two-request cap applies per WebClient instance.
        /// </summary>
        private CallbackQueuesManager _callbacks;
        
        /// <summary>
        /// Creates a new instance of the WebClient class.
        /// </summary>
        public WebClient()
        {
            _callbacks = new CallbackQueuesManager();
            LogLevel = WebClientLogLevel.Full;
            // Both are in milliseconds; HealthCheckClient lowers Timeout to 3000.
            Timeout = 30000;
            ReadWriteTimeout = 60000;
        }

        public WebClientLogLevel LogLevel { get; set; }
        /// <summary>
        /// Raised by CheckStatusCode when HandleResponse sees a 401; AvailabilityEvent is raised
        /// likewise for a 503.
        /// </summary>
        public event Action AuthorizationEvent;
        public event Action AvailabilityEvent;

        public void Pause()
        {
            this._callbacks.Pause();
        }

        public void Resume()
        {
            this._callbacks.Resume();
        }

        public void Abort()
        {
            this._callbacks.Abort();
            base.Abort();
        }

        public void CancelDownloadsForContext( object context )
        {
            this._callbacks.Cancel( context );
        }

        public void Delete( Uri uri, Action<HttpResponseMessage<string>> responseCallback )
        {
            // The caller's callback is the running key, while the library gets a wrapper.
            // ResponseCallback therefore receives the same reference and can find the entry.
            ServerCallback( () => base.Delete( uri, ( response ) => ResponseCallback( response, responseCallback ) ), responseCallback );
        }

        public void Delete( Uri uri, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback )
        {
            ServerCallback( () => base.Delete( uri, completionOption, ( response ) => ResponseCallback( response, responseCallback ) ), responseCallback );
        }

        public void Search( Uri uri, IHttpContent content, Action<HttpResponseMessage<string>> responseCallback )
        {
            ServerCallback( () => base.Search( uri, content, ( response ) => ResponseCallback( response, responseCallback ) ), responseCallback );
        }

        public void Head( Uri uri, Action<HttpResponseMessage<string>> responseCallback )
        {
            ServerCallback( () => base.Head( uri, ( response ) => ResponseCallback( response, responseCallback ) ), responseCallback );
        }

        public void GetString( Uri uri, Action<HttpResponseMessage<string>> responseCallback, Dictionary<string, string> customHeaders = null )
        {
            ServerCallback( () => base.GetString( uri, ( response ) => ResponseCallback( response, responseCallback ), customHeaders ), responseCallback );
        }

        /// <summary>
        /// Gets a byte array from the specified Uri.
        /// </summary>
        public void GetByteArray( Uri uri, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback, object context, Dictionary<string, string> customHeaders = null )
        {
            Action<HttpResponseMessage<byte[]>> queuedResponseCallback = ( response ) => ResponseCallback( response, responseCallback );
            // Only this method passes a context, so CancelDownloadsForContext can drop its
            // downloads while they still wait.
            ServerCallback( () => base.GetByteArray( uri, completionOption, queuedResponseCallback, customHeaders ), responseCallback, context );
        }

        /// <summary>
        /// Makes a patch request to the specified Uri as an asynchronous operation.
        /// </summary>
        public void Patch( Uri uri, IHttpContent content, Action<HttpResponseMessage<string>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null )
        {
            ServerCallback( () => base.Patch( uri, content, ( response ) => ResponseCallback( response, responseCallback ), uploadStatusCallback ), responseCallback );
        }

        /// <summary>
        /// Makes a patch request to the specified Uri as an asynchronous operation.
        /// </summary>
        public void Patch( Uri uri, IHttpContent content, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null )
        {
            ServerCallback( () => base.Patch( uri, content, completionOption, ( response ) => ResponseCallback( response, responseCallback ) ), responseCallback );
        }

        /// <summary>
        /// Post content to the specified Uri as an asynchronous operation.
        /// </summary>
        public void Post( Uri uri, IHttpContent content, Action<HttpResponseMessage<string>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null, bool highestPriority = false, Dictionary<string, string> customHeaders = null )
        {
            // The only method that can jump the queue: highestPriority puts the entry at the head
            // when no slot is free.
            ServerCallback( () => Post( uri, content, ( response ) => ResponseCallback( response, responseCallback ), uploadStatusCallback, customHeaders ), responseCallback, null, highestPriority );
        }

        /// <summary>
        /// Post content to the specified Uri as an asynchronous operation.
        /// </summary>
        public void Post( Uri uri, IHttpContent content, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null )
        {
            ServerCallback( () => base.Post( uri, content, completionOption, ( response ) => ResponseCallback( response, responseCallback ) ), responseCallback );
        }

        /// <summary>
        /// Makes a PUT request to the specified Uri as an asynchronous operation.
        /// </summary>
        public void Put( Uri uri, FileContent content, Action<HttpResponseMessage<string>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null )
        {
            ServerCallback( () =>
            {
                // The multipart body is built only when the start action runs, and wraps the
                // single file part.
                var multipartContentFromFile = new MultipartContent( "----WebKitFormBoundary7MA4YWxkTrZu0gW" );
                multipartContentFromFile.Add( content );
                base.Put( uri, multipartContentFromFile, ( response ) => ResponseCallback( response, responseCallback ), uploadStatusCallback );
            }, responseCallback );
        }

        /// <summary>
        /// Makes a PUT request to the specified Uri as an asynchronous operation.
        /// </summary>
        public void Put( Uri uri, FileContent content, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null )
        {
            ServerCallback( () =>
            {
                var multipartContentFromFile = new MultipartContent( "----WebKitFormBoundary7MA4YWxkTrZu0gW" );
                multipartContentFromFile.Add( content );
                base.Put( uri, multipartContentFromFile, completionOption, ( response ) => ResponseCallback( response, responseCallback ) );
            }, responseCallback );
        }

        private void ServerCallback( Action callback, object runningContext, object context = null, bool skipTheQueue = false )
        {
            if( skipTheQueue )
            {
                this._callbacks.AddPriority( new QueuedCallback( context, runningContext, callback ) );
            }
            else
            {
                this._callbacks.Add( new QueuedCallback( context, runningContext, callback ) );
            }
        }

        private void ResponseCallback( HttpResponseMessage<byte[]> response, Action<HttpResponseMessage<byte[]>> callback )
        {
            // Only the final report frees a slot; reports with a lower percentage pass straight
            // through. Example: with two downloads running, one reaches 100, its entry is removed,
            // and the queue head starts before this callback runs.
            if( response.PercentageComplete == 100 && this._callbacks.Remove( callback ) )
            {
                this._callbacks.RunNext();
            }

            // The caller's callback runs for every report, whether or not an entry was found.
            callback( response );
        }

        private void ResponseCallback( HttpResponseMessage<string> response, Action<HttpResponseMessage<string>> callback )
        {
            if( response.PercentageComplete == 100 && this._callbacks.Remove( callback ) )
            {
                this._callbacks.RunNext();
            }

            callback( response );
        }

        public void HandleResponse( HttpResponseMessage<string> message, Action<WebTextResponse> responseCallback = null )
        {
            if( message != null )
            {
                // Status events fire before the caller sees the wrapped response.
                CheckStatusCode( message.OriginalRequest, message.StatusCode );
            }

            if( null != responseCallback )
            {
                responseCallback.Invoke( new WebTextResponse( message ) );
            }
        }

        public void HandleResponse( HttpResponseMessage<byte[]> message, Action<WebDataResponse> responseCallback = null )
        {
            if( message != null )
            {
                CheckStatusCode( message.OriginalRequest, message.StatusCode );
            }

            if( null != responseCallback )
            {
                responseCallback.Invoke( new WebDataResponse( message ) );
            }
        }

        private void CheckStatusCode( HttpWebRequest messageOriginalRequest, HttpStatusCode messageStatusCode )
        {
            // Only 401 and 503 raise events, and their handlers run synchronously inside
            // HandleResponse.
            switch( messageStatusCode )
            {
                case HttpStatusCode.Unauthorized:
                    AuthorizationEvent?.Invoke();
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    AvailabilityEvent?.Invoke();
                    break;
            }
        }
    }
}
