// Stand-in for ReactiveUI.Fody's [Reactive]: the attribute alone. Its weaver, which makes such properties raise
// PropertyChanged, can't be had here.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
