/*
 * Declares a service that returns or creates the design tools form and its controller.
 */
namespace Obtanix.ToolKit
{
    public interface IDesignToolsFormService
    {
        DesignToolsForm GetDesignToolsForm();

        DesignToolsForm CreateDesignToolsForm();

        DesignToolsFormController GetDesignToolsFormController();
    }
}
