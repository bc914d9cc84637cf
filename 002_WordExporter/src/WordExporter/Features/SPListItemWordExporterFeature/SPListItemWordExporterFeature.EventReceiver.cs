using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using SP.ListItem.WordExporter.Utils;
using SP.ListItem.WordExporter.Utils.Constants;

namespace SP.ListItem.WordExporter.Features {
    /// <summary>
    /// This Feature creates, if not there, the Templates Library (Word Exporter Templates), ensures the field that has the Library Title and adds this field to the default view
    /// </summary>
    [Guid("55a52460-d254-43c3-9981-3b1f796e2a72")]
    public class SPListItemWordExporterFeatureEventReceiver : SPFeatureReceiver {

        /// <summary>
        /// EnsureList and EnsureField reuse the library and the field when they already exist, so
        /// only the view change repeats on a later activation.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties) {
            var web = properties.Feature.Parent as SPWeb;
            //Create the library
            SPList templatesList = web.EnsureList(Lists.Templates, Lists.TemplatesDescription,
                                                  SPListTemplateType.DocumentLibrary);

            //ensure the view field
            SPField templatesListTitle = templatesList.EnsureField(Fields.TemplatesListTitle);

            //view default for the list
            SPView defaultView = templatesList.DefaultView;
            // The field has to be on the list before it can be shown in a view, which is why
            // EnsureField runs first.
            defaultView.ViewFields.Add(templatesListTitle);
            defaultView.Update();

            //Finish
            templatesList.Update();
        }
    }
}
