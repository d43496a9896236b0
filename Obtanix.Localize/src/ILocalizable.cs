/*
 * Contract for objects that gather, assign and clear their localization indices.
 */
using System.Collections.Generic;

namespace Obtanix.Localize
{
  public interface ILocalizable
  {
    void AddLocalizationIndicesTo(ICollection<string> indices);

    void AssignLocalizationIndices();

    void ClearLocalizationIndices();
  }
}
