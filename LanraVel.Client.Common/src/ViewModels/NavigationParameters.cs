/*
 * Carries a page title and an optional list of form ids, null by default, into a navigation call.
 */
using System;
using System.Collections.Generic;

namespace LanraVel.Client.Common.ViewModels;

public class NavigationParameters
{
    public string PageTitle { get; set; }
    public List<Guid> FormIds { get; set; }

    public NavigationParameters(string pageTitle, List<Guid> formIds = null)
    {
        PageTitle = pageTitle;
        FormIds = formIds;
    }
}
