/*
 * Queues application log entries from any caller and writes them to the database from one
 * background thread. That thread opens its own NHibernate session through Inicializar and saves
 * through RepoLogAplicacao. A lock guards the shared pending list: callers append to it, and the
 * thread copies the list, saves each entry and removes an entry only after its save succeeds. A
 * failure anywhere in a pass drops the session, and the next pass starts again with a new one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FrameworkMVC.Classes;
using FrameworkMVC.Code;
using FrameworkMVC.ServiceLog.Modelo;
using FrameworkMVC.ServiceLog.Repositorio;

namespace FrameworkMVC.ServiceLog
{
    public class ProcessadorLog
    {
        private RepoLogAplicacao _repoLogAplicacao;
        private readonly ReaderWriterLockSlim _lockLogsAGravar;
        private readonly List<LogAplicacao> _logsPendentesGravacao;
        private readonly Thread _threadProcessamentoLog;
        private bool _inicializada;
        private IDisposable _sessaoLog;

        /// <summary>
        /// With GravarLogAplicacao off, the lock, list and thread are never created, so
        /// AdicionarLogNaFila would fail on the null lock; callers must check the same setting
        /// first.
        /// </summary>
        public ProcessadorLog()
        {
            if(MvcApplication.Configuracao.ParametrosSistema.GravarLogAplicacao)
            {
                _lockLogsAGravar = new ReaderWriterLockSlim();
                _logsPendentesGravacao = new List<LogAplicacao>();
                _threadProcessamentoLog = new Thread(ProcessarLog);
                // A background thread does not keep the process alive, so entries still queued at
                // shutdown are not saved.
                _threadProcessamentoLog.IsBackground = true;
                _threadProcessamentoLog.Start();
            }
        }

        public void AdicionarLogNaFila(LogAplicacao log)
        {
            _lockLogsAGravar.EnterWriteLock();
            try
            {
                _logsPendentesGravacao.Add(log);
            }
            finally
            {
                _lockLogsAGravar.ExitWriteLock();
            }
        }

        private void ProcessarLog()
        {
            while(true)
            {
                try
                {
                    Inicializar();
                    
                    _lockLogsAGravar.EnterReadLock(); 
                    // Copying under the read lock lets callers keep adding while the slow saves
                    // run without the lock. Entries added after the copy wait for the next pass.
                    var logsPendentes = _logsPendentesGravacao.ToArray();
                    _lockLogsAGravar.ExitReadLock(); 
                    
                    // Each entry leaves the queue right after its own save succeeds. If one save
                    // fails, the entries not yet saved are retried on the next pass.
                    foreach(var log in logsPendentes)
                    {
                        _repoLogAplicacao.Salvar(log);
                        RemoverLogPendenteGravacao(log);
                    }

                    // A pass starts about every 20 seconds, so a new entry can wait about that
                    // long before it is saved.
                    Thread.Sleep(new TimeSpan(0, 0, 20));
                }
                catch(Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                    if(_sessaoLog != null)
                    {
                        try { _sessaoLog.Dispose(); } catch(Exception) { }
                        _sessaoLog = null;
                    }
                    // Clearing the flag makes Inicializar open a new session and repository on the
                    // next pass. Unsaved entries stay queued and are retried.
                    _inicializada = false;
                    Thread.Sleep(new TimeSpan(0, 0, 20));
                }
            }
        }

        /// <summary>
        /// Runs on the background thread; it opens an NHibernate session there and keeps it
        /// until a pass fails, after which a new one is opened.
        /// </summary>
        private void Inicializar()
        {
            if(!_inicializada)
            {
                NHibernateHelper.Configure();
                var sessionFactory = NHibernateHelper.GetSessionFactory();
                var session = sessionFactory.OpenSession();
                _sessaoLog = session;

                _repoLogAplicacao = new RepoLogAplicacao(session);

                _inicializada = true;
            }
        }

        private void RemoverLogPendenteGravacao(LogAplicacao log)
        {
            _lockLogsAGravar.EnterWriteLock();
            try
            {
                // Removes the first entry equal to the saved one, using LogAplicacao's own
                // equality.
                _logsPendentesGravacao.Remove(log);
            }
            finally
            {
                _lockLogsAGravar.ExitWriteLock();
            }
        }
    }
}
