// Stand-in for DevExpress MVVM (POCO view model attributes): written from this project's callers.
using System;

namespace DevExpress.Mvvm.DataAnnotations
{
    /// <summary>
    /// Marks a class that is created through ViewModelSource.Create.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class POCOViewModelAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a virtual get-only property whose getter ViewModelSource overrides to resolve the service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ServicePropertyAttribute : Attribute
    {
        public ServiceSearchMode SearchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ImageAttribute : Attribute
    {
        public ImageAttribute(string imageUri)
        {
            ImageUri = imageUri;
        }

        public string ImageUri { get; }
    }
}
