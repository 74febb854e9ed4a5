/*
 * Buffers items between producers and consumers over one of two back ends, a bounded Channel or a
 * Dataflow pipeline, and hands them to optional per-item or per-batch processors. The constructor
 * decides the route. On the Channel back end, a batch size above zero starts Worker, an item
 * processor alone starts Reader, and with neither the caller pulls items through TryDequeue. On
 * the Dataflow back end, blocks linked to ProcessBatch or ProcessItem do the work. Every route
 * updates the shared Interlocked counters that GetStats reports. Complete stops intake and cancels
 * the shared token, and DisposeAsync then waits for the worker task or the tail block.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace fenvivik.Helpers;

public sealed class UnifiedConcurrentQueue<T> : IDisposable, IAsyncDisposable
{
    public enum BackendType
    {
        Channel,
        Dataflow,
    }

    /// <summary>
    /// A BatchSize of 0 turns batching off. MaxDelay is read only by the Channel worker, as the
    /// interval after which a partial batch is flushed; the Dataflow back end ignores it.
    /// </summary>
    public sealed record BatchOptions(int BatchSize = 0, TimeSpan? MaxDelay = null);

    public sealed record Stats(long Enqueued, long Dequeued, long BatchesProcessed);

    public Action<Exception> OnError { get; set; }
    public Action<IReadOnlyList<T>> OnBatchProcessed { get; set; }
    public Action<T> OnItemProcessed { get; set; }
    private readonly BackendType _backend;
    private readonly BatchOptions _batchOptions;
    private readonly Func<IReadOnlyList<T>, ValueTask> _batchProcessor;
    private readonly Func<T, ValueTask> _itemProcessor;

    // State fields are not volatile, as they are only accessed from the main flow and task continuations,
    // meaning that there are 1-2 happens-befores gaurenteed in async methods anyway
    private readonly int _capacity;
    private readonly CancellationTokenSource _cts = new();
    private readonly Channel<T> _ctxChannel;
    private readonly ITargetBlock<T> _dfInput;
    private readonly IDataflowBlock _dfTail;
    private readonly ArrayPool<T> _pool = ArrayPool<T>.Shared;
    private readonly PeriodicTimer? _timer;
    private readonly Task _workerTask;
    private readonly bool singleReader;
    private readonly bool singleWriter;
    private long _enqueued;
    private long _dequeued;
    private long _batches;

    public UnifiedConcurrentQueue(
        BackendType backend = BackendType.Channel,
        int capacity = 1024,
        BatchOptions? batchOptions = null,
        Func<T, ValueTask>? itemProcessor = null,
        Func<IReadOnlyList<T>, ValueTask>? batchProcessor = null,
        bool singleReader = true,
        bool singleWriter = false)
    {
        _backend = backend;
        _capacity = capacity;
        // Defaulting to a BatchSize of 0 means that omitting the options gives per-item
        // processing, or manual dequeuing when no item processor is given.
        _batchOptions = batchOptions ?? new(0);
        _itemProcessor = itemProcessor;
        _batchProcessor = batchProcessor;
        this.singleReader = singleReader;
        this.singleWriter = singleWriter;

        if (backend is BackendType.Channel)
        {
            // With FullMode set to Wait, writers wait once the channel holds capacity items. This
            // back pressure is what EnqueueAsync awaits.
            BoundedChannelOptions channelOptions = new(_capacity)
            {
                FullMode = BoundedChannelFullMode.Wait,
                SingleReader = this.singleReader,
                SingleWriter = this.singleWriter,
                AllowSynchronousContinuations = true,
            };

            _ctxChannel = Channel.CreateBounded<T>(channelOptions);
            
            // Unified Worker
            if (_batchOptions.BatchSize > 0)
            {
                // The timer exists only when MaxDelay is set. Without it, Worker flushes only on a
                // full batch or when the channel drains after completion.
                _timer = _batchOptions.MaxDelay is { } md ? new(md) : null;
                _workerTask = Task.Run(Worker);
                return;
            }

            if (_itemProcessor != null)
            {
                _workerTask = Task.Run(Reader);
                return;
            }
        }
        else
        {
            if (_batchOptions.BatchSize > 0)
            {
                BatchBlock<T> batcher = new(_batchOptions.BatchSize);
                // The capacity bound sits on the processor block, while the BatchBlock in front of
                // it has no bound. A MaxDegreeOfParallelism of 1 makes batches run one at a time.
                ActionBlock<T[]> processor = new(ProcessBatch, new()
                {
                    BoundedCapacity = _capacity,
                    SingleProducerConstrained = this.singleWriter,
                    MaxDegreeOfParallelism = 1,
                });

                batcher.LinkTo(processor, new() { PropagateCompletion = true });
                _dfInput = batcher;
                _dfTail = processor;
            }
            else
            {
                // Single Block
                ActionBlock<T> processor = new(ProcessItem, new()
                {
                    BoundedCapacity = _capacity,
                    SingleProducerConstrained = this.singleWriter,
                    MaxDegreeOfParallelism = this.singleReader ? 1 : Environment.ProcessorCount,
                });

                _dfInput = processor;
                _dfTail = processor;
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public async ValueTask EnqueueAsync(T item, CancellationToken cancellationToken = default)
    {
        // The counter is raised before the write, so an item whose write is cancelled or refused
        // still counts as enqueued.
        Interlocked.Increment(ref _enqueued);

        switch (_backend)
        {
            case BackendType.Channel:
            {
                await _ctxChannel.Writer.WriteAsync(item, cancellationToken).ConfigureAwait(false);
                break;
            }
            case BackendType.Dataflow:
            default:
            {
                // SendAsync yields false when the block has declined the item, for example after
                // Complete.
                bool accepted = await _dfInput.SendAsync(item, cancellationToken).ConfigureAwait(false);
                if (!accepted) throw new InvalidOperationException("Dataflow input rejected item.");
                break;
            }
        }
    }

    /// <inheritdoc cref="EnqueueAsync(T, CancellationToken)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)] // JIT eliminates the irrelevant code path during devirt
    public void Enqueue(T item)
    {
        Interlocked.Increment(ref _enqueued);

        switch (_backend)
        {
            // The when clause performs the write itself. When TryWrite or Post succeeds, no case
            // matches and the method returns. Only a refused synchronous write starts an
            // asynchronous write, which is not awaited, so the caller never blocks.
            case BackendType.Channel
                when !_ctxChannel.Writer.TryWrite(item):
            {
                _ = _ctxChannel.Writer.WriteAsync(item);
                break;
            }
            case BackendType.Dataflow
                when !_dfInput.Post(item):
            {
                _ = _dfInput.SendAsync(item);
                break;
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryDequeue([MaybeNullWhen(false)] out T item)
    {
        // Dequeuing is possible only when nothing else reads the channel, which means the Channel
        // back end with batching off. Even then, Reader competes for items if an item processor
        // was given.
        if (_backend is BackendType.Channel && _ctxChannel is not null && _batchOptions.BatchSize is 0)
        {
            ChannelReader<T> reader = _ctxChannel.Reader;
            if (reader.TryRead(out item))
            {
                Interlocked.Increment(ref _dequeued);
                return true;
            }

            return false;
        }

        item = default(T);
        return false;
    }

    public int Count => _backend switch
    {
        BackendType.Channel when _ctxChannel is not null && _ctxChannel.Reader.CanCount => _ctxChannel.Reader.Count,
        _ => 0,
    };

    /// <summary>
    /// Each counter is read atomically, but the three reads are separate, so the snapshot may mix
    /// moments.
    /// </summary>
    public Stats GetStats() => new(
        Interlocked.Read(ref _enqueued),
        Interlocked.Read(ref _dequeued),
        Interlocked.Read(ref _batches)
    );

    public void Complete()
    {
        // Cancelling first makes Worker and Reader leave through OperationCanceledException.
        // Completing the writer or input block then refuses further items.
        _cts.Cancel();
        switch (_backend)
        {
            case BackendType.Channel:
                _ctxChannel?.Writer.Complete();
                break;
            case BackendType.Dataflow:
                _dfInput?.Complete();
                break;
        }
    }

    /// <summary>
    /// Unlike DisposeAsync, this does not wait for the worker task or the Dataflow tail to finish.
    /// </summary>
    public void Dispose()
    {
        Complete();
        _timer?.Dispose();
        _cts.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        Complete();
        _timer?.Dispose();
        _cts.Dispose();
        if (_workerTask != null) await _workerTask.ConfigureAwait(false);
        // This is null on the Channel back end. On Dataflow it completes once every accepted item
        // or batch has been processed.
        if (_dfTail != null) await _dfTail.Completion.ConfigureAwait(false);
    }

    #region Execution Logic
    /// <summary>
    /// Unified worker for Channel backend (handles batching and periodically dequeuing)
    /// </summary>
    private async Task Worker()
    {
        int batchSize = _batchOptions.BatchSize;
        PeriodicTimer? timer = _timer;
        ArrayPool<T> pool = _pool;

        // Rent may return a longer array, so the loops bound filling by batchSize rather than
        // buffer.Length.
        T[] buffer = pool.Rent(batchSize);
        int count = 0;
        Task<bool>? read = null, tick = null;

        try
        {
            while (!_cts.IsCancellationRequested)
            {
                // The inner loop stops when the batch is full, when the channel is completed and
                // drained (WaitToReadAsync returns false), or when a timer tick completes before
                // more items arrive for a partial batch; cancellation of _cts.Token ends it with
                // OperationCanceledException.
                while (count < batchSize)
                {
                    // The pending read wait is kept across iterations. If a timer tick wins the
                    // race, the same wait is reused later instead of stacking a new one.
                    read ??= _ctxChannel.Reader.WaitToReadAsync(_cts.Token).AsTask();
                    // The timer is raced only once a partial batch exists, so idle periods never
                    // flush empty batches. For example, with BatchSize 4, three items followed by
                    // a tick deliver a batch of 3.
                    if (timer != null && count > 0)
                    {
                        tick ??= timer.WaitForNextTickAsync(_cts.Token).AsTask();
                        // Clearing tick makes the next partial batch wait for a fresh tick.
                        if (await Task.WhenAny(read, tick).ConfigureAwait(false) == tick) { tick = null; break; }
                    }

                    bool more = await read.ConfigureAwait(false);
                    read = null;
                    // A false result means the channel is completed and empty.
                    if (!more) break;
                    while (count < batchSize && _ctxChannel.Reader.TryRead(out T item)) buffer[count++] = item;
                }

                // Going back to the loop condition lets cancellation end the worker when no items
                // were gathered.
                if (count <= 0) continue;
                try
                {
                    // The items are copied out because buffer is reused for the next batch, while
                    // the processor and callbacks may keep the list they receive.
                    T[] batch = new T[count];
                    Array.Copy(buffer, batch, count);

                    await (_batchProcessor?.Invoke(batch) ?? ValueTask.CompletedTask);
                    Interlocked.Increment(ref _batches);
                    OnBatchProcessed?.Invoke(batch);
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(ex);
                }
                finally
                {
                    // Items are counted as dequeued even when the processor or callback throws,
                    // and count is reset, so a failed batch is dropped rather than retried.
                    Interlocked.Add(ref _dequeued, count);
                    count = 0;
                }
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            pool.Return(buffer);
        }
    }

    /// <summary>
    /// Channel single-item reader (no batching)
    /// </summary>
    private async Task Reader()
    {
        try
        {
            // The enumeration ends when the channel is completed and drained. Cancelling the token
            // throws instead, which the outer catch absorbs.
            await foreach (T item in _ctxChannel.Reader.ReadAllAsync(_cts.Token).ConfigureAwait(false))
            {
                try
                {
                    await (_itemProcessor?.Invoke(item) ?? ValueTask.CompletedTask);
                    OnItemProcessed?.Invoke(item);
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(ex);
                }
                finally
                {
                    // The item is counted even when processing fails, so Dequeued tracks attempts
                    // rather than successes.
                    Interlocked.Increment(ref _dequeued);
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Dataflow block processor for batch
    /// </summary>
    private async Task ProcessBatch(T[] batch)
    {
        try
        {
            // Exceptions are routed to OnError rather than rethrown, so the ActionBlock does not
            // fault and later batches still run.
            await (_batchProcessor?.Invoke(batch) ?? ValueTask.CompletedTask);
            Interlocked.Increment(ref _batches);
            OnBatchProcessed?.Invoke(batch);
        }
        catch (Exception ex)
        {
            OnError?.Invoke(ex);
        }
        finally
        {
            Interlocked.Add(ref _dequeued, batch.Length);
        }
    }

    /// <summary>
    /// Dataflow single-item processor
    /// </summary>
    private async Task ProcessItem(T item)
    {
        try
        {
            // Exceptions are swallowed here so that one failing item does not fault the block.
            // With parallel processing, OnError may be called from several threads at once.
            await (_itemProcessor?.Invoke(item) ?? ValueTask.CompletedTask);
            OnItemProcessed?.Invoke(item);
        }
        catch (Exception ex)
        {
            OnError?.Invoke(ex);
        }
        finally
        {
            Interlocked.Increment(ref _dequeued);
        }
    }
    
    #endregion
}
