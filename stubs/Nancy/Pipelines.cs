// Small working replacement for Nancy (not served by any registry): the request pipelines and the
// startup interfaces that the bootstrapper finds in the loaded assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Nancy.Bootstrapper
{
    public class NamedPipelineBase<T>
    {
        protected readonly List<T> items;

        public NamedPipelineBase(IEnumerable<T> items = null)
        {
            this.items = new List<T>(items ?? Enumerable.Empty<T>());
        }

        public IEnumerable<T> PipelineItems => items;

        public void AddItemToStartOfPipeline(T item) => items.Insert(0, item);

        public void AddItemToEndOfPipeline(T item) => items.Add(item);
    }

    /// <summary>Runs until an item answers with a response; null lets the request go on.</summary>
    public class BeforePipeline : NamedPipelineBase<Func<NancyContext, Response>>
    {
        public BeforePipeline(IEnumerable<Func<NancyContext, Response>> items = null) : base(items) { }

        public Response Invoke(NancyContext context) =>
            items.Select(item => item(context)).FirstOrDefault(response => response != null);
    }

    public class AfterPipeline : NamedPipelineBase<Action<NancyContext>>
    {
        public AfterPipeline(IEnumerable<Action<NancyContext>> items = null) : base(items) { }

        public void Invoke(NancyContext context) => items.ForEach(item => item(context));
    }

    /// <summary>Runs until an item answers for the exception.</summary>
    public class ErrorPipeline : NamedPipelineBase<Func<NancyContext, Exception, dynamic>>
    {
        public ErrorPipeline(IEnumerable<Func<NancyContext, Exception, dynamic>> items = null) : base(items) { }

        public Response Invoke(NancyContext context, Exception exception) =>
            items.Select(item => (Response)item(context, exception)).FirstOrDefault(response => response != null);
    }

    public interface IPipelines
    {
        BeforePipeline BeforeRequest { get; }
        AfterPipeline AfterRequest { get; }
        ErrorPipeline OnError { get; }
    }

    public class Pipelines : IPipelines
    {
        public Pipelines()
        {
            BeforeRequest = new BeforePipeline();
            AfterRequest = new AfterPipeline();
            OnError = new ErrorPipeline();
        }

        /// <summary>A per-request copy of the application's pipelines.</summary>
        public Pipelines(IPipelines application)
        {
            BeforeRequest = new BeforePipeline(application.BeforeRequest.PipelineItems);
            AfterRequest = new AfterPipeline(application.AfterRequest.PipelineItems);
            OnError = new ErrorPipeline(application.OnError.PipelineItems);
        }

        public BeforePipeline BeforeRequest { get; }
        public AfterPipeline AfterRequest { get; }
        public ErrorPipeline OnError { get; }
    }

    /// <summary>Run once, when the application starts.</summary>
    public interface IApplicationStartup
    {
        void Initialize(IPipelines pipelines);
    }

    /// <summary>Run for every request, on that request's own pipelines.</summary>
    public interface IRequestStartup
    {
        void Initialize(IPipelines pipelines, NancyContext context);
    }
}

namespace Nancy.IO
{
    /// <summary>Lets a writer be disposed without closing the response stream under it.</summary>
    public class UnclosableStreamWrapper : Stream
    {
        private readonly Stream inner;

        public UnclosableStreamWrapper(Stream inner)
        {
            this.inner = inner;
        }

        public override bool CanRead => inner.CanRead;
        public override bool CanSeek => inner.CanSeek;
        public override bool CanWrite => inner.CanWrite;
        public override long Length => inner.Length;
        public override long Position { get => inner.Position; set => inner.Position = value; }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
        public override void SetLength(long value) => inner.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);

        protected override void Dispose(bool disposing) => inner.Flush();
    }
}
