/*
 * Declares the callback signature that receives an ObservableXmlTextReader when it is invoked.
 */
using DomainModel.Core.Common;
using DomainModel.Core.Context;

namespace DomainModel.Core.Common.Utility {
  public delegate void XmlObserverHandler(ObservableXmlTextReader reader);
}
