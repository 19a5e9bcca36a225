using Microsoft.Office.Interop.Excel;
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ExportKitAddInMicrosoftOfficeInteropExcel.UseCases
{
    /// <summary>
    /// Caso de uso para exportação resumida.
    /// </summary>
    public class UseExportSummarized
    {
        /// <summary>
        /// Controla para realizar a tarefa em paralelo, privando de ter mais de um acesso ao mesmo tempo para exportar.
        /// </summary>
        private readonly object synchronizationObject = new object();

        /// <summary>
        /// Linha que deve iniciar o processamento do <see cref="DataTable"/> para exportar ao Excel
        /// </summary>
        public uint RowInitialValues
        {
            get;
            set;
        }

        /// <summary>
        /// Ação para definir rótulo de progresso do processamento no processo
        /// </summary>
        public Action<string> SetLabelProgress
        {
            get;
            set;
        }

        /// <summary>
        /// Ação para definir estado indeterminado dependendo do processo do processamento em andamento
        /// </summary>
        public Action<bool> SetIndeterminateState
        {
            get;
            set;
        }

        /// <summary>
        /// Ação para definir visibilidade do progresso dependendo do status do processamento em andamento
        /// </summary>
        public Action<bool> SetVisibilityProgress
        {
            get;
            set;
        }

        /// <summary>
        /// Executa o processo para gerar a exportação
        /// </summary>
        /// <returns>Tarefa em background do processamento</returns>
        public Task GenerateExport()
        {
            // The work runs on a thread-pool thread, and the lock allows only one Generate at a
            // time for each instance; separate instances do not exclude each other.
            return Task.Run(() =>
            {
                lock (synchronizationObject)
                {
                    Generate();
                }
            });
        }

        /// <summary>
        /// Processamento que ocorre ao executar, é liberado acesso as informações para criar a exportação.
        /// </summary>
        private void Generate()
        {
            // Excel is created from its COM class ID, and the wrappers are disposed in reverse
            // order: the workbook first, then the application.
            using (ComWrapper<Application> appWrapper = new ComWrapper<Application>(
                (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(
                    Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")))))
            {
                // The workbook created here is not saved or filled before the using blocks end.
                using (new ComWrapper<Workbook>(appWrapper.ObjectCOM.Workbooks.Add()))
                {
                    //Finaliza o fluxo por aqui
                    return;
                }
            }
        }
    }
}
