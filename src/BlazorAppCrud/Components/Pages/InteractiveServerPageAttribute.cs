/*
 * Class attribute that marks a component to render in the InteractiveServer render mode.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorAppCrud.Components.Pages;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class InteractiveServerPageAttribute : RenderModeAttribute
{
    public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
}
