using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using TypeMock.ArrangeActAssert;

namespace Obtanix.ToolKit
{
    public static class TestUtils
    {
        /// <summary>
        /// Sets up the fakes for the verify/export tests.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="readRestricted">Read restricted flag value for the second check.</param>
        /// <param name="nullParameter">If parameter will be null on the second lookup.</param>
        public static (IBasicParameter, IParameterDocument) GetVerifyExportFakes(ParameterName parameterName, bool readRestricted, bool nullParameter)
        {
            // NextInstance fakes the next object of this type the code under test creates, so call
            // this before that object is created.
            IParameterDocument parameterDoc = Isolate.Fake.NextInstance<IParameterDocument>();
            IBasicParameter basicParam = Isolate.Fake.NextInstance<IBasicParameter>();

            Queue<bool> readRestrictedValues = new Queue<bool>();
            readRestrictedValues.Enqueue(false);
            if (readRestricted)
            {
                readRestrictedValues.Enqueue(true);
            }
            else
            {
                readRestrictedValues.Enqueue(false);
            }

            // Each Parameter lookup takes the next queued value, so only two lookups are
            // supported. The second returns null when nullParameter is set.
            Queue<IBasicParameter> parameterValues = new Queue<IBasicParameter>();
            parameterValues.Enqueue(basicParam);
            if(nullParameter)
            {
                parameterValues.Enqueue(null);
            }
            else
            {
                parameterValues.Enqueue(basicParam);
            }
            //create the document and parameter fake
            Isolate.WhenCalled(() => parameterDoc.Parameter(parameterName)).WithExactArguments().DoInstead(
               context => parameterValues.Dequeue());

            // Each read of IsReadRestricted takes the next queued value, so the first read gives
            // false and the second gives readRestricted. A third read dequeues from an empty queue
            // and throws InvalidOperationException.
            Isolate.WhenCalled(() => basicParam.IsReadRestricted).DoInstead(
                context => readRestrictedValues.Dequeue());

            return (basicParam, parameterDoc);
        }
    }
}
